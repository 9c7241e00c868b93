// Stand-in for the host platform: the data layer (linq2db repositories over one SQLite file, FluentMigrator
// tables made from the entities and their builders, the migration runner).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using LinqToDB.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task InsertAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
        Task DeleteAsync(TEntity entity);
    }

    /// <summary>
    /// Inserts, updates and deletes in this stub publish no entity events, use no cache and always
    /// remove rows, unlike nopCommerce's repository, which raises inserted, updated and deleted
    /// events and marks soft-deleted entities as Deleted instead of removing them.
    /// </summary>
    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DataContext _dataContext;

        public EntityRepository(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public IQueryable<TEntity> Table => _dataContext.GetTable<TEntity>();

        public async Task<TEntity> GetByIdAsync(int? id)
        {
            return id is null ? null : await Table.FirstOrDefaultAsync(entity => entity.Id == id.Value);
        }

        public async Task InsertAsync(TEntity entity)
        {
            ArgumentNullException.ThrowIfNull(entity);
            entity.Id = await _dataContext.InsertWithInt32IdentityAsync(entity);
        }

        public async Task UpdateAsync(TEntity entity)
        {
            ArgumentNullException.ThrowIfNull(entity);
            await _dataContext.UpdateAsync(entity);
        }

        public async Task DeleteAsync(TEntity entity)
        {
            ArgumentNullException.ThrowIfNull(entity);
            await _dataContext.DeleteAsync(entity);
        }
    }

    public static class NopDataSettings
    {
        public static string ConnectionString(string dataFile) => "Data Source=" + dataFile;

        /// <summary>linq2db options for the file: entities map by the rules of <see cref="EntityMetadataReader"/></summary>
        public static DataOptions Options(string dataFile)
        {
            var mappingSchema = new MappingSchema();
            mappingSchema.AddMetadataReader(new EntityMetadataReader());
            return new DataOptions().UseSQLite(ConnectionString(dataFile), SQLiteProvider.Microsoft).UseMappingSchema(mappingSchema);
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
    }

    public static class NameCompatibilityManager
    {
        private static readonly Lazy<Dictionary<Type, string>> _tableNames = new(() => LoadedTypes()
            .Where(type => typeof(INameCompatibility).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
            .SelectMany(type => ((INameCompatibility)Activator.CreateInstance(type)).TableNames)
            .ToDictionary(pair => pair.Key, pair => pair.Value));

        public static IEnumerable<Type> LoadedTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).SelectMany(assembly =>
            {
                try { return assembly.GetTypes(); }
                catch (ReflectionTypeLoadException exception) { return exception.Types.Where(type => type != null); }
            });
        }

        /// <summary>
        /// This stub only renames tables, unlike nopCommerce's NameCompatibilityManager, which also
        /// renames columns through the ColumnName map of INameCompatibility.
        /// </summary>
        public static string GetTableName(Type type) => _tableNames.Value.TryGetValue(type, out var name) ? name : type.Name;

        /// <summary>A column for each public property of a simple type; enum-typed properties are not columns</summary>
        public static bool IsColumn(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            return property.CanWrite && !type.IsEnum && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid));
        }
    }

    /// <summary>Maps every entity to its table, with Id as identity key and only its simple properties as columns</summary>
    public class EntityMetadataReader : IMetadataReader
    {
        public MappingAttribute[] GetAttributes(Type type)
        {
            return typeof(BaseEntity).IsAssignableFrom(type)
                ? new MappingAttribute[] { new TableAttribute(NameCompatibilityManager.GetTableName(type)) }
                : Array.Empty<MappingAttribute>();
        }

        public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
        {
            if (!typeof(BaseEntity).IsAssignableFrom(type) || memberInfo is not PropertyInfo property)
                return Array.Empty<MappingAttribute>();
            if (property.Name == nameof(BaseEntity.Id))
                return new MappingAttribute[] { new ColumnAttribute { IsPrimaryKey = true, IsIdentity = true } };
            return NameCompatibilityManager.IsColumn(property)
                ? new MappingAttribute[] { new ColumnAttribute() }
                : new MappingAttribute[] { new NotColumnAttribute() };
        }

        public MemberInfo[] GetDynamicColumns(Type type) => Array.Empty<MemberInfo>();

        public string GetObjectID() => nameof(EntityMetadataReader);
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>Creates the entity's table: the Id key, the entity builder's columns, then a column for each other simple property</summary>
        public static void TableFor<TEntity>(this ICreateExpressionRoot create) where TEntity : BaseEntity
        {
            var table = (CreateTableExpressionBuilder)create.Table(NameCompatibilityManager.GetTableName(typeof(TEntity)));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var builderType = NameCompatibilityManager.LoadedTypes()
                .FirstOrDefault(type => typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(type) && !type.IsAbstract);
            if (builderType != null)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);

            foreach (var property in typeof(TEntity).GetProperties().Where(NameCompatibilityManager.IsColumn))
            {
                if (table.Expression.Columns.Any(column => column.Name == property.Name))
                    continue;

                var type = Nullable.GetUnderlyingType(property.PropertyType);
                var column = table.WithColumn(property.Name);
                var options = (type ?? property.PropertyType) switch
                {
                    var t when t == typeof(int) => column.AsInt32(),
                    var t when t == typeof(long) => column.AsInt64(),
                    var t when t == typeof(bool) => column.AsBoolean(),
                    var t when t == typeof(decimal) => column.AsDecimal(18, 4),
                    var t when t == typeof(double) => column.AsDouble(),
                    var t when t == typeof(DateTime) => column.AsDateTime2(),
                    var t when t == typeof(Guid) => column.AsGuid(),
                    _ => column.AsString(int.MaxValue)
                };
                if (type != null || property.PropertyType == typeof(string))
                    options.Nullable();
                else
                    options.NotNullable();
            }
        }
    }
}

namespace Nop.Data.Migrations
{
    /// <summary>
    /// This stub has only Installation, unlike nopCommerce's enum, which also has NoMatter and
    /// Update; nopCommerce's migration manager also runs NoMatter migrations along with the
    /// requested type.
    /// </summary>
    public enum MigrationProcessType
    {
        Installation
    }

    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    public interface IMigrationManager
    {
        void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType);
    }

    /// <summary>Runs an assembly's migrations of one process type through FluentMigrator's SQLite runner</summary>
    public class MigrationManager : IMigrationManager
    {
        private readonly string _connectionString;

        public MigrationManager(string dataFile)
        {
            _connectionString = NopDataSettings.ConnectionString(dataFile);
        }

        public void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType)
        {
            using var services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(_connectionString))
                .AddSingleton<IMigrationManager>(this)
                .BuildServiceProvider(false);
            using var scope = services.CreateScope();
            var runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();

            var migrations = assembly.GetTypes()
                .Select(type => (type, attribute: type.GetCustomAttribute<NopMigrationAttribute>()))
                .Where(m => typeof(IMigration).IsAssignableFrom(m.type) && m.attribute?.TargetMigrationProcess == migrationProcessType)
                .OrderBy(m => m.attribute.Version);
            foreach (var (type, _) in migrations)
                runner.Up((IMigration)ActivatorUtilities.CreateInstance(scope.ServiceProvider, type));
        }
    }
}
