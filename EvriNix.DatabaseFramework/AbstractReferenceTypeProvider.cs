/*
 * Database-backed provider for reference types whose built-in values are static properties of the
 * type. It derives from AbstractDataProvider with a connection, collects those properties in
 * GetBaseData, and makes new IDs start at UserSpaceStartId. Insert, Update and Delete throw
 * InvalidProviderOperationException when IsHardcoded is true and OverrideHardcodeLimit is false,
 * and otherwise pass straight to the base provider.
 */
namespace EvriNix.DatabaseFramework
{
	using System.Collections.Generic;
	using System.Reflection;


	public abstract class AbstractReferenceTypeProvider<T> : AbstractDataProvider<T> where T : class, IDatabaseReferenceType
	{
		private static string InvalidOperationMessage = "Operation not valid for hard-coded reference types";

        /// <summary>
        /// Passes the connection through and null for the base's remaining two arguments.
        /// </summary>
        public AbstractReferenceTypeProvider(IDatabase database, IDatabaseConnection connection) : base(database, connection, null, null)
        {
        }


        public AbstractReferenceTypeProvider(AbstractReferenceTypeProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null) : base(toCopy, newDatabase, newTableManager)
		{
		}


        public abstract bool IsHardcoded { get; }


        public virtual IEnumerable<T> GetBaseData()
        {
            IEnumerable<T> baseData = this.Database.ListFactory.Create<T>(null);

            // Values come from static properties of DatabaseObjectType, not from static fields.
            IEnumerable<PropertyInfo> staticProperties = ReflectionHelper.GetStaticProperties(this.DatabaseObjectType, this.DatabaseObjectType);

            if (staticProperties != null)
            {
                T dummyObject = this.CreateInstance();

                foreach (PropertyInfo propInfo in staticProperties)
                {
                    // PropertyInfo.GetValue ignores its target for a static property, so the new
                    // instance only fills that argument; values that are null, not a T, or have an
                    // ID of 0 or below are skipped.
                    T enumeratedValue = propInfo.GetValue(dummyObject) as T;

                    if (enumeratedValue != null && enumeratedValue.Id > 0)
                    {
                        this.Database.ListFactory.AddToList<T>(baseData, enumeratedValue);
                    }
                }
            }

            return baseData;
        }

        protected virtual int UserSpaceStartId
        {
            get { return 1000; }
        }


        /// <summary>
        /// The base's GetNextId(int) receives UserSpaceStartId as its minimum, so new IDs never
        /// fall below 1000 unless a subclass lowers it.
        /// </summary>
        public override int GetNextId()
        {
            return this.GetNextId(this.UserSpaceStartId);
        }


        public override bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true)
        {
            // OverrideHardcodeLimit is not overridden here, so its base value decides whether a
            // hard-coded type accepts writes.
            if (this.IsHardcoded == true && this.OverrideHardcodeLimit == false)
                throw new InvalidProviderOperationException(InvalidOperationMessage);

            return base.Insert(parentList, obj, upsertChildren);            
        }


        public override bool Insert(IDatabaseObject obj, bool upsertChildren = true)
        {
            if (this.IsHardcoded == true && this.OverrideHardcodeLimit == false)
                throw new InvalidProviderOperationException(InvalidOperationMessage);

            return base.Insert(obj, upsertChildren);
        }

        public override bool Delete(IDatabaseObject obj)
        {
            if (this.IsHardcoded == true && this.OverrideHardcodeLimit == false)
                throw new InvalidProviderOperationException(InvalidOperationMessage);

            return base.Delete(obj);
        }


        public override bool Update(IDatabaseObject obj, bool noUpdateChildren)
        {
            if (this.IsHardcoded == true && this.OverrideHardcodeLimit == false)
                throw new InvalidProviderOperationException(InvalidOperationMessage);

            return base.Update(obj, noUpdateChildren);
        }
    }
}
