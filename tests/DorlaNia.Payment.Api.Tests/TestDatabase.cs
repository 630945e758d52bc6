/*
 * Rebuilds a named PostgreSQL database for each test run and hands its connection string to the
 * app under test. FindRoot locates the solution folder, and Create drops and recreates the
 * database through the postgres admin database, then loads the schema script from under that
 * folder. Configuration wraps the returned string as the Default connection string.
 */
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace DorlaNia.Payment.Api.Tests
{
    /// <summary>
    /// Makes a fresh PostgreSQL database from src/Database/schema.sql (role dorlania, as .ci/run
    /// and the README set it up).
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// Computed once, on first use of the class; Create reads the schema path from it.
        /// </summary>
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            // Climbs one parent folder per pass until the folder holding the solution file is
            // reached.
            while (!File.Exists(Path.Combine(dir, "DorlaNia.Payment.Api.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Create(string name)
        {
            const string server = "Host=127.0.0.1;Username=dorlania;Password=dorlania;Database=";
            using (var admin = new NpgsqlConnection(server + "postgres"))
            {
                admin.Open();
                // FORCE ends sessions left open on the old database by an earlier run, which would
                // otherwise block the drop.
                new NpgsqlCommand($"DROP DATABASE IF EXISTS {name} WITH (FORCE)", admin).ExecuteNonQuery();
                new NpgsqlCommand($"CREATE DATABASE {name}", admin).ExecuteNonQuery();
            }
            using var db = new NpgsqlConnection(server + name);
            db.Open();
            // The whole schema script goes in one command, so every statement in it runs against
            // the new database.
            new NpgsqlCommand(File.ReadAllText(Path.Combine(Root, "src", "Database", "schema.sql")), db).ExecuteNonQuery();
            return server + name;
        }

        public static IConfiguration Configuration(string connectionString) => new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Default"] = connectionString }).Build();
    }
}
