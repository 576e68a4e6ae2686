using System.Text.Json;

namespace SYRORIX.TaskScheduler.Common.MAUI;

/// <summary>
/// Keeps the settings in a JSON file in the application data folder under the application's name,
/// creating folder and defaults on first use.
/// </summary>
public class JsonConfigService
{
    private readonly string _filePath;

    public JsonConfigService(string applicationName)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), applicationName);
        Directory.CreateDirectory(folder);
        _filePath = Path.Combine(folder, "config.json");

        if (File.Exists(_filePath))
        {
            Configuration = JsonSerializer.Deserialize<Configuration>(File.ReadAllText(_filePath)) ?? new Configuration();
        }
        else
        {
            Configuration = new Configuration();
            Save();
        }
    }

    public Configuration Configuration { get; set; }

    public void Save()
    {
        File.WriteAllText(_filePath, JsonSerializer.Serialize(Configuration, new JsonSerializerOptions { WriteIndented = true }));
    }
}

public class Configuration
{
    public ServerConfig ServerConfig { get; set; } = new();
    public UiConfig UiConfig { get; set; } = new();
}

public class ServerConfig
{
    public string ServerLocation { get; set; } = "localhost";
    public int ServerPort { get; set; } = 5600;
    // The client's Pong handler takes the HTTP port as the answering discovery port less 1001.
    public int ServerDiscoveryPort { get; set; } = 6601;
    public bool CanAutoDiscovery { get; set; }
}

public class UiConfig
{
    public string TimeZoneID { get; set; } = TimeZoneInfo.Local.Id;
}
