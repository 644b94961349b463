namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// The data access handle an object manager works through: the tenant it serves and the
    /// repository that keeps the tenant's XML field values.
    /// </summary>
    public class DataManager
    {
        #region PUBLIC VARIABLES

        public string TenantName;

        public IXMLRepository XMLRepository;

        #endregion

        #region CONSTRUCTORS

        public DataManager(string TenantName)
        {
            this.TenantName = TenantName;
            XMLRepository = new XMLRepository(TenantName);
        }

        #endregion
    }

    /// <summary>
    /// The reading side of a data manager; object managers only take it as a constructor argument.
    /// </summary>
    public class DataManagerReader
    {
    }

    /// <summary>
    /// The writing side of a data manager; object managers only take it as a constructor argument.
    /// </summary>
    public class DataManagerWriter
    {
    }
}
