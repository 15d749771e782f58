/*
 * Checks that the SQL system log provider is built from the configuration section, and that
 * Initialize validates its name/value settings, fills in defaults and refuses bad input with
 * ProviderException messages.
 */
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using Garlebex.Share.Logging;
using Xunit;

namespace Tests
{
    public class SystemLogProviderTests
    {
        [Fact]
        public void InstanceAndProvidersComeFromTheConfigSection()
        {
            // Instance is the only configured provider and the same object stored under its name
            // in Providers; its application name and connection string come from Tests.dll.config.
            var provider = Assert.IsType<SqlSystemLogProvider>(SystemLogProvider.Instance);
            Assert.Same(provider, SystemLogProvider.Providers["SqlSystemLogProvider"]);
            Assert.Single(SystemLogProvider.Providers);
            Assert.Equal("Tests", provider.ApplicationName);
            Assert.Contains("127.0.0.1,14330", provider.ConnectionString);
        }

        [Fact]
        public void InitializeChecksItsSettings()
        {
            var provider = new SqlSystemLogProvider();
            // A null name and an empty description fall back to defaults, and with no
            // applicationName entry the application name is "/".
            provider.Initialize(null, new NameValueCollection { { "connectionStringName", "SystemLog" }, { "description", "" } });
            Assert.Equal("SqlSystemLogProvider", provider.Name);
            Assert.Equal("SQL SystemLog provider", provider.Description);
            Assert.Equal("/", provider.ApplicationName);

            // A null config throws ArgumentNullException rather than ProviderException.
            Assert.Throws<ArgumentNullException>(() => new SqlSystemLogProvider().Initialize("p", null));
            AssertRefused("Empty or missing connectionStringName", new NameValueCollection());
            // The named connection string is absent here; in the next case it exists but is empty,
            // and after that any leftover key such as timeout is refused.
            AssertRefused("Missing connection string", new NameValueCollection { { "connectionStringName", "Nowhere" } });
            AssertRefused("Empty connection string", new NameValueCollection { { "connectionStringName", "EmptyLog" } });
            AssertRefused("Unrecognized attribute: timeout", new NameValueCollection { { "connectionStringName", "SystemLog" }, { "timeout", "5" } });
        }

        /// <summary>
        /// Builds a new provider for each case so that one failed Initialize cannot affect the
        /// next.
        /// </summary>
        static void AssertRefused(string message, NameValueCollection config)
        {
            var e = Assert.Throws<ProviderException>(() => new SqlSystemLogProvider().Initialize("p", config));
            Assert.Equal(message, e.Message);
        }
    }
}
