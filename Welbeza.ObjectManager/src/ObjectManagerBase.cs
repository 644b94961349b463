/*
 * Holds the state that derived object managers share: a DataManager handle and two flags, with
 * constructors that pass user, language and tenant context on to WelbezaBase. The DataManager is
 * never created here; a caller supplies it through a constructor or by assigning the public field.
 */
using Welbeza.DataAccessLayer;

using Welbeza;

namespace Welbeza.ObjectManager
{
    /// <summary>
    /// Common base for object managers: holds the data access handle plus the tenant, user and
    /// language context passed through to WelbezaBase.
    /// </summary>
    public abstract class ObjectManagerBase : WelbezaBase
    {
        #region PRIVATE VARIABLES

        #endregion

        #region PUBLIC VARIABLES

        public DataManager OMDataManager;

        public bool InternalCall = false;

        /// <summary>
        /// Only the constructor taking OperationInTransaction sets this; every other constructor
        /// leaves it false.
        /// </summary>
        public bool IsOperationInTransaction = false;

        #endregion

        #region CONSTRUCTORS

        public ObjectManagerBase()
            : base()
        {

        }

        public ObjectManagerBase(string TenantName)
            : base(TenantName)
        {

        }

        /// <summary>
        /// Runs the parameterless WelbezaBase constructor, then copies the tenant from the supplied
        /// DataManager, so DataManagerObj must not be null.
        /// </summary>
        public ObjectManagerBase(DataManager DataManagerObj)
        {
            OMDataManager = DataManagerObj;
            this.TenantName = DataManagerObj.TenantName;
        }

        /// <summary>
        /// Leaves OMDataManager null until a caller assigns it.
        /// </summary>
        public ObjectManagerBase(ulong UserID, string CurrentLanguage, string TenantName) : base(UserID, CurrentLanguage, TenantName)
        {

        }

        public ObjectManagerBase(ulong UserID, string CurrentLanguage, string TenantName, DataManager DataManagerObj) : base(UserID, CurrentLanguage, TenantName)
        {
            OMDataManager = DataManagerObj;
        }

        public ObjectManagerBase(ulong UserID, string CurrentLanguage, string TenantName, bool OperationInTransaction, DataManager DataManagerObj) : base(UserID, CurrentLanguage, TenantName)
        {
            OMDataManager = DataManagerObj;
            IsOperationInTransaction = OperationInTransaction;
        }

        public ObjectManagerBase(DataManagerReader OMDataReader, DataManagerWriter OMDataWriter)
        {
        }

        #endregion

        #region PRIVATE METHODS

        #endregion

        #region PUBLIC METHODS

        #endregion
    }
}
