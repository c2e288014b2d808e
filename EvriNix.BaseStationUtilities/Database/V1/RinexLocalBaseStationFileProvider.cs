/*
 * Provider for locally stored base station file records that adds nothing to the generic base
 * provider; the file provider inserts a file's last downloaded record through it.
 */
using EvriNix.DatabaseFramework;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.DataModel.V1;

namespace EvriNix.BaseStationUtilities.Database.V1
{
    public interface IRinexLocalBaseStationFileProvider : IDatabaseObjectProvider<RinexLocalBaseStationFile>
    {
    }

    internal class RinexLocalBaseStationFileProvider : BaseDataObjectProvider<RinexLocalBaseStationFile>, IRinexLocalBaseStationFileProvider
    {
        public RinexLocalBaseStationFileProvider(IDatabase database, IDatabaseConnection conn) : base(database, conn)
        { }
    }
}
