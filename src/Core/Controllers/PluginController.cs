/*
 * Shows the plugins listed under the "PluginSettings" configuration section and flips one plugin's
 * IsActive flag by rewriting appsettings.Plugins.json in the content root. Index reads through
 * IConfiguration, while ToggleStatus edits the file directly and tells the console that a restart
 * is required. Every path of ToggleStatus, including failures, ends with a redirect back to Index.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

using Peach.Core.Auth;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// Controller for managing plugin functionality.
    /// </summary>
    [HasPermission(CorePermissions.EditCompany)]
    public class PluginController : Controller
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _env;
        private readonly Peach.Core.Services.ILoggerService _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginController"/> class with the specified configuration, hosting environment, and logger.
        /// </summary>
        public PluginController(Microsoft.Extensions.Configuration.IConfiguration configuration, Microsoft.AspNetCore.Hosting.IWebHostEnvironment env, Peach.Core.Services.ILoggerService logger)
        {
            _configuration = configuration;
            _env = env;
            _logger = logger;
        }

        /// <summary>
        /// GET: /Plugin/Index
        /// </summary>
        public IActionResult Index()
        {
            // Each child key of PluginSettings becomes one entry. A missing IsActive reads as
            // false, and a missing section gives an empty list.
            var plugins = _configuration.GetSection("PluginSettings")
                .GetChildren()
                .Select(s => new PluginStatus
                {
                    Name = s.Key,
                    IsActive = s.GetValue<bool>("IsActive")
                }).ToList();

            // The top-level "Warning" value is null when absent and reaches the view through
            // ViewData.
            ViewData["Warning"] = _configuration.GetValue<string>("Warning");
            
            return View(plugins);
        }

        /// <summary>
        /// Toggles the active status for a given plugin and updates the appsettings.Plugins.json file.
        /// </summary>
        /// <param name="pluginName">The logical name of the plugin to toggle.</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ToggleStatus(string pluginName)
        {
            _logger.Information("initiated toggling status of plugin '" + pluginName + "'.");

            string filePath = System.IO.Path.Combine(_env.ContentRootPath, "appsettings.Plugins.json");
            
            // A missing file is reported only on the console, not to the logger, and the user
            // returns to Index with no message.
            if (!System.IO.File.Exists(filePath))
            {
                System.Console.WriteLine("Error: appsettings.Plugins.json not found.");
                return RedirectToAction("Index");
            }

            try
            {
                // Read the JSON file into a JsonNode
                string jsonString = System.IO.File.ReadAllText(filePath);
                
                // Invalid JSON makes Parse throw, and the catch below handles it; the
                // null-conditional covers a document that is the JSON literal null.
                var jsonNode = System.Text.Json.Nodes.JsonNode.Parse(jsonString);
                var pluginSettings = jsonNode?["PluginSettings"];
                
                if (pluginSettings != null)
                {
                    // The plugin is looked up by exact key. An unknown name or a missing
                    // PluginSettings object leaves the file untouched and logs nothing further.
                    var pluginConfig = pluginSettings[pluginName];
                    if (pluginConfig != null)
                    {
                        // A missing IsActive counts as false, so the first toggle writes true;
                        // with "IsActive": true the file gets false. A non-boolean value throws
                        // and is caught below.
                        bool currentStatus = pluginConfig["IsActive"]?.GetValue<bool>() ?? false;
                        pluginConfig["IsActive"] = !currentStatus;

                        // Save the updated JSON
                        var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
                        // The whole document is serialized again with indentation, so the file's
                        // existing layout is replaced.
                        string updatedJson = System.Text.Json.JsonSerializer.Serialize(jsonNode, options);
                        System.IO.File.WriteAllText(filePath, updatedJson);

                        _logger.Information($"Plugin '{pluginName}' status toggled to {!currentStatus}.");
                        
                        System.Console.WriteLine($"Configuration for {pluginName} toggled to {!currentStatus}. Application restart is required.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged, and the user is still redirected to Index.
                _logger.Error("Error updating plugin configuration for plugin '" + pluginName + "': " + ex.Message);
                System.Console.WriteLine($"Error updating plugin configuration: {ex.Message}");
            }

            return RedirectToAction("Index");
        }
    }

    /// <summary>
    /// Represents the status of a plugin.
    /// </summary>
    public class PluginStatus
    {
        /// <summary>
        /// Defaults to empty so a status is never left with a null name.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; }
    }
}
