/*
 * Checks that both ObjectManagerBase constructors, reached through an empty subclass, keep the
 * given DataManager and set the tenant, user and language.
 */
using Welbeza.DataAccessLayer;
using Welbeza.ObjectManager;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Object managers carry the data manager and the tenant, user and language.</summary>
    public class ObjectManagerTests
    {
        /// <summary>
        /// Adds nothing; it only forwards to the base constructors so the base class can be
        /// constructed.
        /// </summary>
        private class ItemManager : ObjectManagerBase
        {
            public ItemManager(DataManager DataManagerObj) : base(DataManagerObj) { }
            public ItemManager(ulong UserID, string CurrentLanguage, string TenantName, DataManager DataManagerObj)
                : base(UserID, CurrentLanguage, TenantName, DataManagerObj) { }
        }

        [Fact]
        public void ManagersCarryTheirDataManagerAndContext()
        {
            var dataManager = new DataManager("DEMO");

            // The one-argument constructor takes the tenant from the DataManager.
            var fromDataManager = new ItemManager(dataManager);
            Assert.Same(dataManager, fromDataManager.OMDataManager);
            Assert.Equal("DEMO", fromDataManager.TenantName);

            // The context constructor uses its TenantName argument, OTHER, over the DataManager's
            // DEMO, and starts outside a transaction.
            var fromContext = new ItemManager(7, "en-US", "OTHER", dataManager);
            Assert.Same(dataManager, fromContext.OMDataManager);
            Assert.Equal(7UL, fromContext.UserID);
            Assert.Equal("en-US", fromContext.CurrentLanguage);
            Assert.Equal("OTHER", fromContext.TenantName);
            Assert.False(fromContext.IsOperationInTransaction);
        }
    }
}
