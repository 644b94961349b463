namespace Welbeza
{
    /// <summary>
    /// Common base of the object managers and the query processors: the tenant, user and
    /// language that a call runs for.
    /// </summary>
    public class WelbezaBase
    {
        #region PUBLIC VARIABLES

        public string TenantName;

        public ulong UserID;

        public string CurrentLanguage;

        #endregion

        #region CONSTRUCTORS

        public WelbezaBase()
        {

        }

        public WelbezaBase(string TenantName)
        {
            this.TenantName = TenantName;
        }

        public WelbezaBase(ulong UserID, string CurrentLanguage, string TenantName)
        {
            this.UserID = UserID;
            this.CurrentLanguage = CurrentLanguage;
            this.TenantName = TenantName;
        }

        #endregion
    }
}
