/*
 * Covers the companion assembly's container and CampaignServices helpers. IOCProvider resolves a
 * singleton LogService registered through StructureMap's ObjectFactory. LogException writes to a
 * .log file in the Logs folder, and RandomSpinText picks one option from each {a|b} group. The
 * URL, Base64, text-file splitting and Clone helpers are checked on edge inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MassPlanner.DTO.Services;
using StructureMap;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Container and logging of the companion assembly.
    /// </summary>
    public class CompanionServicesTests
    {
        [Fact]
        public void LogServiceRegisteredAsSingleton_IsResolvedAsOneInstance()
        {
            // Sets up StructureMap's static ObjectFactory; the test then expects
            // IOCProvider.Instance to resolve from that container, giving the same LogService both
            // times.
            ObjectFactory.Initialize(x => x.ForSingletonOf<ILogService>().Use<LogService>());

            var first = IOCProvider.Instance.Get<ILogService>();
            var second = IOCProvider.Instance.Get<ILogService>();

            Assert.IsType<LogService>(first);
            Assert.Same(first, second);
        }

        [Fact]
        public void LogException_IsWrittenToLogFileUnderLogsFolder()
        {
            // A fresh GUID in the message lets the test find this very entry in a log file that
            // other writes may share.
            var marker = Guid.NewGuid().ToString();

            CampaignServices.LogException(new InvalidOperationException(marker), "test context");

            var file = LogService.CurrentLogFile;
            // The file lies directly in the Logs folder under the program's local path and has the
            // .log extension.
            Assert.Equal(CampaignServices.GetFullLocalPath("Logs"), Path.GetDirectoryName(file));
            Assert.EndsWith(".log", file);
            var content = File.ReadAllText(file);
            Assert.Contains(marker, content);
            Assert.Contains("test context", content);
        }
    }

    /// <summary>
    /// Spin syntax {a|b}: one option per group, nested groups, unbalanced braces.
    /// </summary>
    public class SpinTextTests
    {
        [Fact]
        public void ValidSyntax_PicksOneOption()
        {
            var result = CampaignServices.RandomSpinText("{Hello|Hi} world");

            Assert.True(result.IsValidSyntax);
            Assert.Contains(result.Result, new[] { "Hello world", "Hi world" });
        }

        [Fact]
        public void NestedGroups_ResolveInnermostFirst()
        {
            var possible = new[] { "Hi there", "Good day there", "Nice day there" };

            // Twenty runs give the random choices a chance to take several branches, and each
            // result must be one of the three outcomes.
            for (int i = 0; i < 20; i++)
            {
                var result = CampaignServices.RandomSpinText("{Hi|{Good|Nice} day} there");
                Assert.True(result.IsValidSyntax);
                Assert.Contains(result.Result, possible);
            }
        }

        [Fact]
        public void UnbalancedBraces_AreInvalidAndTextIsKept()
        {
            var result = CampaignServices.RandomSpinText("{Hello|Hi world");

            Assert.False(result.IsValidSyntax);
            // With unbalanced braces nothing is spun, and Result is the input unchanged.
            Assert.Equal("{Hello|Hi world", result.Result);
        }
    }

    /// <summary>
    /// Text, URL and copy helpers.
    /// </summary>
    public class TextServicesTests
    {
        [Fact]
        public void IsValidUrl_NullIsNotValid()
        {
            Assert.False(CampaignServices.IsValidUrl(null));
        }

        [Fact]
        public void Base64_PassesNullThrough()
        {
            Assert.Null(CampaignServices.Base64Encode(null));
            Assert.Null(CampaignServices.Base64Decode(null));
        }

        [Fact]
        public void ExtractMultipleTextPostsFromFile_SplitsOnBlankLines()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Mixes CRLF and LF line ends, runs of blank lines and a line of only a space and
                // a tab; posts are trimmed, and a line break inside a post comes back as
                // Environment.NewLine.
                File.WriteAllText(path, "First post\r\nsecond line\r\n\r\n  Second post  \n\n\n \t\nThird post\n");

                var posts = CampaignServices.ExtractMultipleTextPostsFromFile(path);

                Assert.Equal(new[] { "First post" + Environment.NewLine + "second line", "Second post", "Third post" }, posts);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Serializable]
        public class Sample
        {
            public List<string> Items = new List<string>();
        }

        [Fact]
        public void Clone_IsIndependentDeepCopy()
        {
            var original = new Sample();
            original.Items.Add("a");

            var copy = CampaignServices.Clone(original);
            // Clearing the copy's list must leave the original's item, so Clone copies the list
            // rather than sharing it.
            copy.Items.Clear();

            Assert.NotSame(original, copy);
            Assert.Equal(new[] { "a" }, original.Items);
        }
    }
}
