using System.IO;
using System.Linq;
using System.Windows.Forms;
using Selvovio.CCManage.BLL.DbEntity;
using Xunit;

[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]
[assembly: AssemblyFixture(typeof(Selvovio.CCManage.BLL.Tests.FreshDatabase))]

namespace Selvovio.CCManage.BLL.Tests
{
    /// <summary>
    /// Each run starts from the bundled database: the copy in the data folder is removed before
    /// anything touches DbContext.
    /// </summary>
    public class FreshDatabase
    {
        public static readonly string DataFile = Application.CommonAppDataPath.Replace(Application.ProductVersion, string.Empty) + "/CCManage.db";

        public FreshDatabase()
        {
            File.Delete(DataFile);
        }
    }

    public class DataStoreTests
    {
        [Fact]
        public void FirstTouchCopiesPatchesAndLoadsTheDatabase()
        {
            var context = DbContext.Instance;

            Assert.True(File.Exists(FreshDatabase.DataFile));
            Assert.Contains(context.Acquirers, a => a.ACID == "900");
            Assert.NotNull(context.AgentTradeRecord);
            context.PlanRule.AddToDatabase(new PlanRule { PlanName = "job1", FreeMode = true });
            context.ReloadPlanRule();
            Assert.True(context.PlanRule.Single(r => r.PlanName == "job1").FreeMode);
        }
    }
}
