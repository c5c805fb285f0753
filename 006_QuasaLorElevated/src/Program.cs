/*
 * Runs one elevated request named on the command line: it checks the arguments, reads the request,
 * runs an ElevatedRound of cleaning, startup and tune-up work on a dedicated STA thread, and
 * writes the result to a path derived from the request path, with exit codes showing which step
 * stopped it.
 */
using System.Text.Json;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Startup;
using QuasaLor.Platform.TuneUp;

namespace QuasaLor.Elevated
{
    internal class Program
    {
        private static int Main(string[] args) => Run(args);

        internal static int Run(string[] args)
        {
            string requestPath;
            // Only the exact form "--request <path>" is accepted, and any other argument count or
            // flag returns 2.
            if (args is not null && args.Length == 2 && args[0] == "--request")
                requestPath = args[1];
            else
                return 2;

            var resultPath = ElevatedFiles.ResultPath(requestPath);
            // An existing result or progress file or folder returns 3 before any work starts, so
            // earlier output is not overwritten.
            if (File.Exists(resultPath) || Directory.Exists(resultPath))
                return 3;

            var progressPath = ElevatedFiles.ProgressPath(requestPath);
            if (File.Exists(progressPath) || Directory.Exists(progressPath))
                return 3;

            ElevatedRequest? request;
            // I/O, access or JSON errors and a null request all return 4.
            try { request = ElevatedFiles.ReadRequest(requestPath); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
            { return 4; }

            if (request is null) return 4;

            var gate = PathGate.ForThisUser();
            ElevatedResult? result = null;
            var thread = new Thread(() =>
            {
                var cleaner = new Cleaner(
                    RemovalBackends.ForThisMachine(), gate, new RecycleBinAdvisor(),
                    RunningApps.Holding, null, null);
                var hives = StartupHives.ForThisUser();
                result = new ElevatedRound(
                    cleaner, gate, new SystemServices(),
                    new StartupRound(hives, new ScheduledTasks(), StartupWriters.ForThisMachine(hives)),
                    new TuneUpRound(TuneUpRunners.ForThisMachine(false), progressPath),
                    progressPath).Run(request);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits for the round to finish, so result is set before it is written.
            thread.Join();

            ElevatedFiles.WriteResult(resultPath, result!);
            return 0;
        }
    }
}
