using System.Text.Json;

namespace POS.Persistence.Services;

/// <summary>
/// Servicio para gestionar la configuración de la base de datos.
/// Permite cambiar entre SQLite local y PostgreSQL (Railway) en tiempo de ejecución.
/// </summary>
public static class DatabaseConfigService
{
    /// <summary>
    /// The saved connection choice lives here. This folder is separate from the one GetSqlitePath
    /// uses for the database file.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "POSSystem", "dbconfig.json");

    private static string? _connectionString;
    private static string? _databaseSchema;
    private static bool _isPostgreSql;
    private static bool _isInitialized;
    /// <summary>
    /// Every read and write of the static state goes through this lock. Each getter initializes
    /// lazily on first access.
    /// </summary>
    private static readonly object _lock = new();
    
    // Conexión a Railway PostgreSQL TCP Proxy (formato externo)
    private const string RAILWAY_POSTGRESQL_CONNECTION = "Host=switchyard.proxy.rlwy.net;Port=12646;Database=railway;Username=postgres;Password=YOUR_DB_PASSWORD;SSL Mode=VerifyFull";

    /// <summary>
    /// Obtiene la cadena de conexión actual.
    /// </summary>
    public static string? ConnectionString
    {
        get
        {
            lock (_lock)
            {
                if (!_isInitialized) 
                {
                    LoadConfig();
                }
                return _connectionString;
            }
        }
    }

    /// <summary>
    /// Indica si se está usando PostgreSQL.
    /// </summary>
    public static bool IsPostgreSql
    {
        get
        {
            lock (_lock)
            {
                if (!_isInitialized) 
                {
                    LoadConfig();
                }
                return _isPostgreSql;
            }
        }
    }

    /// <summary>
    /// Obtiene el schema de PostgreSQL configurado.
    /// </summary>
    public static string? DatabaseSchema
    {
        get
        {
            lock (_lock)
            {
                if (!_isInitialized) 
                {
                    LoadConfig();
                }
                return _databaseSchema;
            }
        }
    }

    /// <summary>
    /// Indica si la app está en modo conectado (PostgreSQL).
    /// </summary>
    public static bool IsConnectedMode => IsPostgreSql && !string.IsNullOrEmpty(ConnectionString);

    /// <summary>
    /// Habilita el modo conectado con Railway PostgreSQL.
    /// </summary>
    public static void EnableConnectedMode()
    {
        lock (_lock)
        {
            _connectionString = RAILWAY_POSTGRESQL_CONNECTION;
            _databaseSchema = null; // Schema viene de la conexión
            _isPostgreSql = true;
            _isInitialized = true;
            // Saving inside the lock keeps the file consistent with the fields just set.
            SaveConfig();
        }
    }

    /// <summary>
    /// Configura la conexión a PostgreSQL.
    /// </summary>
    public static void SetPostgreSqlConnection(string? connectionString, string? schema = null)
    {
        lock (_lock)
        {
            // Si no se proporciona conexión, usar Railway por defecto
            if (string.IsNullOrEmpty(connectionString))
            {
                _connectionString = RAILWAY_POSTGRESQL_CONNECTION;
            }
            else
            {
                _connectionString = connectionString;
            }
            
            if (!string.IsNullOrEmpty(schema))
            {
                _databaseSchema = schema;
                // Agregar Search Path a la cadena de conexión si no está incluido
                if (!_connectionString.Contains("Search Path", StringComparison.OrdinalIgnoreCase))
                {
                    // Public follows the schema so that unqualified names still resolve there. For
                    // example, schema "shop" appends ";Search Path=shop,public". An existing
                    // Search Path in the string takes precedence over the schema argument, and
                    // the schema reported is then the one it names.
                    _connectionString = _connectionString + $";Search Path={schema},public";
                }
                else
                {
                    _databaseSchema = ExtractSchemaFromConnectionString(_connectionString);
                }
            }
            else
            {
                // With no schema given, any Search Path already in the string supplies it. If
                // there is none, the schema stays null.
                _databaseSchema = ExtractSchemaFromConnectionString(_connectionString);
            }
            _isPostgreSql = true;
            _isInitialized = true;
            
            SaveConfig();
        }
    }

    /// <summary>
    /// Extrae el schema del Search Path de la cadena de conexión.
    /// </summary>
    private static string? ExtractSchemaFromConnectionString(string connectionString)
    {
        const string searchPathKey = "Search Path=";
        // The key is matched without regard to case. The value runs to the next ';' or to the end.
        // For example, "Host=h;Search Path=shop,public" yields "shop".
        var idx = connectionString.IndexOf(searchPathKey, StringComparison.OrdinalIgnoreCase);
        if (idx < 0)
        {
            return null;
        }

        var start = idx + searchPathKey.Length;
        var end = connectionString.IndexOf(';', start);
        if (end < 0)
        {
            end = connectionString.Length;
        }

        var value = connectionString.Substring(start, end - start);
        // validar simple (evita ids con comas)
        var parts = value.Split(',', StringSplitOptions.None);
        if (parts.Length != 0 && !string.IsNullOrEmpty(parts[0]))
        {
            var first = parts[0].Trim();
            // When "public" comes first, there is no custom schema and the result is null.
            if (first != "public")
            {
                return first;
            }
        }

        return null;
    }

    /// <summary>
    /// Vuelve a SQLite (modo offline).
    /// </summary>
    public static void ResetToSqlite()
    {
        lock (_lock)
        {
            _connectionString = null;
            _databaseSchema = null;
            _isPostgreSql = false;
            // This stays marked initialized so the getters do not reload and overwrite the SQLite
            // state.
            _isInitialized = true;
            
            try
            {
                if (File.Exists(ConfigPath))
                {
                    // Deletion errors are ignored, and the in-memory mode is SQLite either way.
                    File.Delete(ConfigPath);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Obtiene la ruta de SQLite local.
    /// </summary>
    public static string GetSqlitePath()
    {
        var appDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "TELLATEC POS", "database");
        
        if (!Directory.Exists(appDataPath))
        {
            // The folder must exist before SQLite can create pos.db there.
            Directory.CreateDirectory(appDataPath);
        }
        
        return Path.Combine(appDataPath, "pos.db");
    }

    private static void LoadConfig()
    {
        // The saved file is not read here. Each process starts in SQLite mode until a setter runs.
        _isInitialized = true;
        // Siempre iniciar en SQLite; el modo "online" se aplica en runtime.
        _connectionString = null;
        _databaseSchema = null;
        _isPostgreSql = false;
    }

    private static void SaveConfig()
    {
        try
        {
            var dir = Path.GetDirectoryName(ConfigPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var config = new DbConfig
            {
                ConnectionString = _connectionString,
                DatabaseSchema = _databaseSchema,
                IsPostgreSql = _isPostgreSql
            };

            var json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            // This overwrites the whole file. Write errors are swallowed, so the mode still
            // applies in memory but may not be remembered.
            File.WriteAllText(ConfigPath, json);
        }
        catch (Exception) { }
    }

    private static void LoadFromFile()
    {
        try
        {
            if (File.Exists(ConfigPath))
            {
                var json = File.ReadAllText(ConfigPath);
                var config = JsonSerializer.Deserialize<DbConfig>(json);
                // A JSON "null" or any read error falls through to the SQLite defaults below.
                if (config != null)
                {
                    _connectionString = config.ConnectionString;
                    _databaseSchema = config.DatabaseSchema;
                    _isPostgreSql = config.IsPostgreSql;
                    return;
                }
            }
        }
        catch (Exception) { }
        
        // Sin configuración = SQLite
        _connectionString = null;
        _databaseSchema = null;
        _isPostgreSql = false;
    }

    /// <summary>
    /// The property names are the JSON keys in the saved file. Renaming one stops existing files
    /// from loading that value.
    /// </summary>
    private class DbConfig
    {
        public string? ConnectionString { get; set; }
        public string? DatabaseSchema { get; set; }
        public bool IsPostgreSql { get; set; }
    }
}
