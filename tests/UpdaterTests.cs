/*
 * Checks that the updater program, run under mono against the program folder, moves files staged
 * in its Updates subfolder into the program folder and restarts the service. A restart shows as a
 * changed process id in the service lock file and a service that answers again.
 */
using System.IO;
using Xunit;

namespace LorsaLin.AppAssist.Tests
{
    [Collection("service")]
    public class UpdaterTests
    {
        private readonly ServiceFixture service;

        public UpdaterTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void Updater_MovesTheUpdatesIntoPlaceAndRestartsTheService()
        {
            var lockFile = Path.Combine(ServiceFixture.ProgramFolder, "LorsaLin.AppAssistService.lock");
            // The lock file holds the running service's process id, read before updating so it can
            // be compared afterwards.
            var processId = File.ReadAllText(lockFile).Trim();
            var updates = Path.Combine(ServiceFixture.ProgramFolder, "Updates");
            Directory.CreateDirectory(updates);
            File.WriteAllText(Path.Combine(updates, "Update1.txt"), "one");
            File.WriteAllText(Path.Combine(updates, "Update2.txt"), "two");

            // Exit code 0 is the updater's success signal.
            Assert.Equal(0, ServiceFixture.Run("mono", "LorsaLin.AppAssistUpdater.exe", ServiceFixture.ProgramFolder));

            Assert.Empty(Directory.GetFiles(updates));
            Assert.Equal("one", File.ReadAllText(Path.Combine(ServiceFixture.ProgramFolder, "Update1.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(ServiceFixture.ProgramFolder, "Update2.txt")));
            // A different id means the old service process was replaced, not just left running.
            Assert.NotEqual(processId, File.ReadAllText(lockFile).Trim());
            Assert.True(service.IsServiceAnswering());
        }
    }
}
