/*
 * Memory-backed provider for reference types whose values are declared as static fields of the
 * type itself. Initialize reads those fields through GetBaseData and inserts each one into the
 * cache, and GetNextId makes new IDs start at UserSpaceStartId. Insert, Update and Delete throw
 * when IsHardcoded is true and OverrideHardcodeLimit is false; as written here
 * OverrideHardcodeLimit always reads true, so the guards pass.
 */
namespace EvriNix.DatabaseFramework
{
	using System.Collections.Generic;
	using System.Reflection;


	public abstract class AbstractMemoryReferenceTypeProvider<T> : AbstractMemoryProvider<T> where T : class, IDatabaseReferenceType
	{
		private static string InvalidOperationMessage = "Operation not valid for hard-coded reference types";

        public AbstractMemoryReferenceTypeProvider(IDatabase database) : base(database, null, null)
        {
        }
        

        public AbstractMemoryReferenceTypeProvider(AbstractMemoryReferenceTypeProvider<T> toCopy, IDatabase newDatabase = null, ITableManager newTableManager = null) : base(toCopy, newDatabase, newTableManager)
		{
		}


        public abstract bool IsHardcoded { get; }


        /// <summary>
        /// Always true, and the setter discards any value, so the hard-coded guards below pass
        /// unless a subclass overrides this property again; Initialize's inserts go through those
        /// guards.
        /// </summary>
        public override bool OverrideHardcodeLimit
		{
			get { return true; }
			set { }
		}


        public virtual IEnumerable<T> GetBaseData()
		{
			IEnumerable<T> baseData = this.Database.ListFactory.Create<T>(null);

            // Static fields of DatabaseObjectType are read; a null result from ReflectionHelper
            // returns the empty list.
            IEnumerable<FieldInfo> staticFields = ReflectionHelper.GetStaticFields(this.DatabaseObjectType);

            if (staticFields != null)
            {
                // The instance only fills the target argument of FieldInfo.GetValue, which ignores
                // its target for static fields.
                T dummyObject = this.CreateInstance();

                foreach (FieldInfo fieldInfo in staticFields)
                {
                    T enumeratedValue = fieldInfo.GetValue(dummyObject) as T;

                    // A field whose value is not a T, is null, or has an ID of 0 or below is left
                    // out.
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
			// GetNextId passes this as minId, so with cached built-in IDs {1, 2, 3} the next ID is
			// 1000 rather than 4.
			get { return 1000; }
		}


        public override int GetNextId()
        {
            return this.GetNextId(this.UserSpaceStartId);
        }


        public override bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true)
        {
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


        public override void Initialize()
        {
            IEnumerable<T> baseData = this.GetBaseData();

            foreach (T obj in baseData)
            {
                // Each base value goes through this class's single-object Insert override, so the
                // hard-coded guard is checked once per value.
                this.Insert(obj);
            }
        }
	}
}
