/*
 * Registers the test database connection once and provides helpers that reset static authorization
 * state, make unique names and run setup calls with root rights. AsRoot sets IsRoot only for the
 * duration of a call, so AddUser and AddObject never leave root switched on.
 */
using System;
using AAASecurity;
using AAASecurity.Authorization;
using BLToolkit.Data;
using Xunit;

namespace Belvinix.Tests.Security
{
    /// <summary>AAASecurity keeps static state (AuthorizationManager.IsRoot, Instance, audit filters): its tests run one by one.</summary>
    [CollectionDefinition("AAASecurity")]
    public class SecurityCollection
    {
    }

    /// <summary>The test database (BELVINIX_TEST_DB, schema from create_v001.sql) and setup done as root, as SecExtract does.</summary>
    public static class SecurityDb
    {
        static SecurityDb()
        {
            // The static constructor runs before any member is used, so the connection is
            // registered before the first database call; the environment variable overrides the
            // local default.
            DbManager.AddConnectionString(Environment.GetEnvironmentVariable("BELVINIX_TEST_DB")
                ?? "Host=localhost;Username=belvinix;Password=belvinix;Database=belvinix");
        }

        public static void Reset()
        {
            AuthorizationManager.ClearInstance();
            AuthorizationManager.IsRoot = false;
        }

        public static string NewName(string prefix)
        {
            // The "N" format gives 32 hex digits without hyphens; only the first 10 are kept, so
            // "user" becomes "user" plus 10 hex digits.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static T AsRoot<T>(Func<T> action)
        {
            AuthorizationManager.IsRoot = true;
            try
            {
                return action();
            }
            finally
            {
                // Runs even if the action throws, so a failed setup does not leave later code
                // running as root.
                AuthorizationManager.IsRoot = false;
            }
        }

        public static void AsRoot(Action action)
        {
            // Returns a dummy 0 so the generic overload can be reused.
            AsRoot(() => { action(); return 0; });
        }

        public static User AddUser()
        {
            return AsRoot(() => SecSubjectManager.AddUser(NewName("user"), false));
        }

        public static SecurityObject AddObject()
        {
            return AsRoot(() => SecObjectManager.Add(NewName("Tests.Object."), "Тестовый объект", "Тесты"));
        }
    }
}
