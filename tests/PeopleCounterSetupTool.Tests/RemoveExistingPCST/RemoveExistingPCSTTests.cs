/*
 * Runs the built RemoveExistingPCST exe under mono against a temporary file of product lines, then
 * returns the lines still in that file once the process has exited. The file path reaches the exe
 * through the MSI_REGISTRY environment variable. Each line holds an upgrade code, a product code
 * and an install context, separated by spaces. The tests expect the given upgrade code's products
 * to be removed except those in the machine context, and expect no change when no argument is
 * passed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PeopleCounterSetupTool.Tests.RemoveExistingPCST
{
    // Runs the built exe under Mono against the msi.dll stand-in (stubs/msi) and a temporary product file.
    public class RemoveExistingPCSTTests
    {
        const string U = "{11111111-2222-3333-4444-555555555555} ";
        /// <summary>
        /// Appends n to eleven zeros, so a single digit fills the twelve-digit last GUID group. U
        /// ends with a space, so U + P(...) yields one space-separated line.
        /// </summary>
        static string P(int n, string context) => "{A0000000-0000-0000-0000-00000000000" + n + "} " + context;

        static string[] Run(string args, params string[] products)
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, products);
            // The exe path comes from the assembly metadata entry keyed "RemoveExistingPCST";
            // First throws if that entry is absent.
            var exe = typeof(RemoveExistingPCSTTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RemoveExistingPCST").Value;
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false };
            psi.EnvironmentVariables["MSI_REGISTRY"] = file;
            // Waiting for exit before reading makes the returned lines reflect the finished run.
            using (var p = Process.Start(psi)) p.WaitForExit();
            var left = File.ReadAllLines(file);
            File.Delete(file);
            return left;
        }

        [Fact]
        public void RemovesAllButPerMachineProductsOfTheUpgradeCode()
        {
            var other = "{99999999-2222-3333-4444-555555555555} " + P(4, "userunmanaged");
            var left = Run(U, U + P(1, "userunmanaged"), U + P(2, "usermanaged"), U + P(3, "machine"), other);
            Assert.Equal(new[] { U + P(3, "machine"), other }, left);
        }

        [Fact]
        public void MissingArgumentLeavesFileUntouched() =>
            Assert.Equal(new[] { U + P(1, "userunmanaged") }, Run("", U + P(1, "userunmanaged")));
    }
}
