using Dapper;
using Npgsql;

namespace DorlaNia.Payment.Api.Database.Concrete
{
    /// <summary>
    /// Opens connections to the "Default" PostgreSQL database. Columns are snake_case and map onto
    /// the PascalCase model members (tran_reference1 -> TranReference1).
    /// </summary>
    public abstract class DbRepositoryBase
    {
        private readonly string _connectionString;

        static DbRepositoryBase()
        {
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        protected DbRepositoryBase(IConfiguration configuration)
        {
            _connectionString = configuration.GetConnectionString("Default")
                ?? throw new InvalidOperationException("Connection string \"Default\" is missing.");
        }

        protected NpgsqlConnection Connect() => new NpgsqlConnection(_connectionString);

        /// <summary>
        /// The first row, or null when there is none.
        /// </summary>
        protected async Task<T> FirstOrNull<T>(string sql, object parameters)
        {
            await using var connection = Connect();
            return (await connection.QueryFirstOrDefaultAsync<T>(sql, parameters))!;
        }

        protected async Task<IEnumerable<T>> List<T>(string sql, object parameters)
        {
            await using var connection = Connect();
            return await connection.QueryAsync<T>(sql, parameters);
        }

        protected async Task<T> Scalar<T>(string sql, object parameters)
        {
            await using var connection = Connect();
            return (await connection.ExecuteScalarAsync<T>(sql, parameters))!;
        }

        protected async Task Execute(string sql, object parameters)
        {
            await using var connection = Connect();
            await connection.ExecuteAsync(sql, parameters);
        }

        /// <summary>
        /// Blank text counts as "not given" in optional filters.
        /// </summary>
        protected static string? Given(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
