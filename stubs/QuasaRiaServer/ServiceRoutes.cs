using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRiaServer
{
    /// <summary>
    /// The server's other paths: server info, licencing (always refused), logging, the scheduler's
    /// workflow results, saved files, settings, schema cache, dimension security, connections and
    /// popular user reports.
    /// </summary>
    public static class ServiceRoutes
    {
        public static void MapServices(this IEndpointRouteBuilder app, JsonStore store, Repository repo, IConfiguration settings)
        {
            app.On(store, "GET", "Api/Command/ServerInfo", c => Json.Ok(new JObject
            {
                ["ServerVersion"] = settings["ServerVersion"] ?? typeof(ServiceRoutes).Assembly.GetName().Version.ToString(),
                ["MinimumClientVersion"] = settings["MinimumClientVersion"] ?? "",
                ["RepositoryName"] = settings["RepositoryName"] ?? Path.GetFileName(store.Folder),
                ["RepositoryRequiresUpgrade"] = false, ["RepositoryVersion"] = settings.GetValue("RepositoryVersion", 0),
                ["RequiredRepositoryVersion"] = settings.GetValue("RepositoryVersion", 0), ["ServerAuthenticationType"] = 0,
                ["ClientCanQueryLog"] = false, ["RepositoryNotConnected"] = false, ["PasswordResetFeatureAvailable"] = false,
                ["AppInsightsConnString"] = null, ["ClientCanOfferUpdates"] = false
            }));
            app.On(store, "GET", "Api/Command/PingAuthorized", c => Results.Ok());
            app.On(store, "GET", "Api/Chatbot/Available", c => Json.Ok(settings.GetValue("ChatbotAvailable", false)));

            // Licencing: a licence server stand-in always refuses: no keys, no feature, no device seat.
            app.On(store, "GET", "Api/Command/Licencing", c => Json.Ok(new JObject { ["LicenceKeys"] = new JArray(), ["TimeNow"] = DateTime.UtcNow, ["SecureDate"] = true }));
            app.On(store, "GET", "Api/Command/LicencedFeature/{userId}/{code}", c => Json.Ok(false));
            app.On(store, "GET", "Api/Authentication/DeviceCheck", c => Json.Fail($"No QuasaRia licence is available for device '{c.Q("deviceName")}'."));
            app.On(store, "POST", "Api/Authentication/ReleaseLicence", c => Results.Ok());

            // Log entries (LogEntryModel lists) go to logs.jsonl with who sent them.
            app.On(store, "POST", "Api/Logging/AppendLogEntries", c => AppendLog(store, c, "Client"));
            app.On(store, "POST", "Api/GatewayService/AppendLogEntries", c => AppendLog(store, c, "GatewayService"));
            app.On(store, "GET", "Api/GatewayService/Ping", c => Results.Ok());
            app.On(store, "GET", "Api/GatewayService/TestAuthenticated", c => Results.Ok());

            // Scheduler: workflow results as the WorkerService reports them, in workflowresults.json.
            app.On(store, "GET", "Api/SchedulerService/Ping", c => Results.Ok());
            app.On(store, "POST", "Api/SchedulerService/SetWorkflowStatus", c => Workflow(store, c, c.B("WorkflowResultId"), r =>
            {
                r["Status"] = Json.T((JObject)c.Body, "Status");
                ((JArray)r["StatusHistory"]).Add(new JObject { ["Status"] = r["Status"], ["Date"] = DateTime.UtcNow, ["By"] = c.UserName });
            }));
            app.On(store, "POST", "Api/SchedulerService/MarkScheduledWorkflowFinished", c => Workflow(store, c, c.B("WorkflowResultId"), r =>
            {
                r["Status"] = Json.T((JObject)c.Body, "Status");
                r["DateFinished"] = Json.T((JObject)c.Body, "DateFinished");
                ((JArray)r["StatusHistory"]).Add(new JObject { ["Status"] = r["Status"], ["Date"] = DateTime.UtcNow, ["By"] = c.UserName });
            }));
            app.On(store, "POST", "Api/SchedulerService/CreateWorkflowTaskResult", c => Workflow(store, c, c.B("ScheduledWorkflowResultId"), r => ((JArray)r["Tasks"]).Add(c.Body)));

            app.On(store, "POST", "Api/SaveFile/SaveFileToDisk", c => SaveFile(store, c, settings));

            // System settings and e-mail settings come from the QuasaRiaServer:SystemSettings section.
            app.On(store, "GET", "Api/SystemSettings/PublishedReportEndpointSetting", c => Json.Ok(settings["SystemSettings:PublishedReportEndpointSetting"]));
            app.On(store, "GET", "Api/EmailSettings", c =>
            {
                JToken email = Section(settings.GetSection("SystemSettings:EmailSettings"));
                return email == null ? Json.Fail("No e-mail settings are set on this server.") : Json.Ok(email);
            });

            // Connections, catalogs and data sources an administrator put in connections.json.
            app.On(store, "GET", "Api/Connections/Connections", c =>
            {
                JObject saved = store.Map("connections");
                var connections = saved["Connections"] as JArray ?? new JArray();
                return Json.Ok(new JObject
                {
                    ["RepositoryHasConnections"] = connections.Count > 0, ["Connections"] = connections,
                    ["Catalogs"] = saved["Catalogs"] ?? new JArray(), ["DataSources"] = saved["DataSources"] ?? new JArray(),
                    ["GroupDatabaseSchemaBySchemaIdentifier"] = saved["GroupDatabaseSchemaBySchemaIdentifier"] ?? false
                });
            });

            // Dimension security items of a user and its groups, from dimensionsecurity.json (keyed by id).
            app.On(store, "GET", "Api/DimensionSecurity/All", c =>
            {
                Guid userId = Json.Id(c.Q("userId")) ?? Guid.Empty;
                JObject saved = store.Map("dimensionsecurity");
                return Json.Ok(new JArray(repo.GroupsOf(userId).Prepend(userId).SelectMany(id => saved[id.ToString()] as JArray ?? new JArray())));
            });

            MapSchemaCache(app, store);
            MapPopularReports(app, store);
        }

        private static IResult AppendLog(JsonStore store, Call c, string source)
        {
            foreach (JToken entry in (c.Body as JArray) ?? new JArray())
            {
                store.Append("logs", new JObject { ["Received"] = DateTime.UtcNow, ["Source"] = source, ["User"] = c.UserName, ["Entry"] = entry });
            }

            return Results.Ok();
        }

        private static IResult Workflow(JsonStore store, Call c, string resultId, Action<JObject> change)
        {
            if (Json.Id(resultId) == null)
            {
                return Json.Fail("A workflow result id is required.");
            }

            JObject results = store.Map("workflowresults");
            var result = results[resultId] as JObject;
            if (result == null)
            {
                result = new JObject { ["WorkflowResultId"] = resultId, ["Status"] = null, ["DateFinished"] = null, ["StatusHistory"] = new JArray(), ["Tasks"] = new JArray() };
                results[resultId] = result;
            }

            change(result);
            store.Save("workflowresults");
            return Results.Ok();
        }

        /// <summary>
        /// Writes a generated file (SaveFileApiModel) below QuasaRiaServer:SaveFileFolder (default
        /// the data folder's "files"), in TargetDirectory taken as relative, named by NamingStrategy.
        /// </summary>
        private static IResult SaveFile(JsonStore store, Call c, IConfiguration settings)
        {
            string root = Path.GetFullPath(settings["SaveFileFolder"] ?? Path.Combine(store.Folder, "files"));
            string target = (c.B("TargetDirectory") ?? "").Replace('\\', '/').TrimStart('/');
            target = target.Length > 1 && target[1] == ':' ? target.Substring(2).TrimStart('/') : target;
            string directory = Path.GetFullPath(Path.Combine(root, target));
            string fileName = Path.GetFileName(c.B("FileName") ?? "");
            if (!directory.StartsWith(root, StringComparison.Ordinal) || fileName.Length == 0 || c.B("FileData") == null)
            {
                return Json.Fail("A file name, file data and a target directory inside the server's file folder are required.");
            }

            string[] extensions = { ".xlsx", ".json", ".xml" };
            int fileType = int.TryParse(c.B("FileType"), out int type) ? type : 0;
            if (Path.GetExtension(fileName).Length == 0 && fileType >= 0 && fileType < extensions.Length)
            {
                fileName += extensions[fileType];
            }

            string stem = Path.GetFileNameWithoutExtension(fileName), extension = Path.GetExtension(fileName);
            string strategy = c.B("NamingStrategy") ?? "0";
            string name = strategy == "2" || strategy == "AppendDate" ? $"{stem}_{DateTime.Now:yyyyMMdd}{extension}"
                : strategy == "3" || strategy == "AppendDateTime" ? $"{stem}_{DateTime.Now:yyyyMMddHHmmss}{extension}" : fileName;
            Directory.CreateDirectory(directory);
            for (int i = 1; (strategy == "1" || strategy == "AppendIncrementingNumber") && File.Exists(Path.Combine(directory, name)); i++)
            {
                name = $"{stem}_{i}{extension}";
            }

            File.WriteAllBytes(Path.Combine(directory, name), Convert.FromBase64String(c.B("FileData")));
            return Results.Ok();
        }

        private static JToken Section(IConfigurationSection section)
        {
            if (!section.GetChildren().Any())
            {
                return section.Value == null ? null : new JValue(section.Value);
            }

            var o = new JObject();
            foreach (IConfigurationSection child in section.GetChildren())
            {
                o[child.Key] = Section(child);
            }

            return o;
        }

        private static void MapSchemaCache(IEndpointRouteBuilder app, JsonStore store)
        {
            const string Base = "Api/DataSourceSchemaCache/";
            Func<Call, JObject, bool> matches = (c, e) => (string)e["ConnectionId"] == c.Q("connectionId")
                && (c.Q("entityName") == null || (string)e["EntityName"] == c.Q("entityName"))
                && (c.Q("entityName") == null || ((string)e["SchemaName"] ?? "") == (c.Q("schemaName") ?? ""));
            Func<JObject, JObject> status = e => new JObject
            {
                ["ConnectionId"] = e["ConnectionId"], ["SchemaName"] = e["SchemaName"], ["EntityName"] = e["EntityName"], ["DateCached"] = e["DateCached"],
                ["ColumnCount"] = (e.SelectToken("Cache.entity.Columns") ?? e.SelectToken("Cache.Entity.Columns"))?.Count() ?? 0
            };
            Func<JObject, JObject> model = e => new JObject { ["ConnectionId"] = e["ConnectionId"], ["SchemaName"] = e["SchemaName"], ["EntityName"] = e["EntityName"], ["Cache"] = e["Cache"] };
            JArray caches = store.List("schemacache");

            app.On(store, "PUT", Base + "SchemaCache", c =>
            {
                var sent = (JObject)c.Body;
                var entry = new JObject
                {
                    ["ConnectionId"] = Json.S(sent, "ConnectionId"), ["SchemaName"] = Json.S(sent, "SchemaName"), ["EntityName"] = Json.S(sent, "EntityName"),
                    ["DateCached"] = DateTime.UtcNow, ["Cache"] = Json.T(sent, "Cache")
                };
                foreach (JObject old in caches.OfType<JObject>().Where(e => (string)e["ConnectionId"] == (string)entry["ConnectionId"]
                    && (string)e["EntityName"] == (string)entry["EntityName"] && ((string)e["SchemaName"] ?? "") == ((string)entry["SchemaName"] ?? "")).ToList())
                {
                    caches.Remove(old);
                }

                caches.Add(entry);
                store.Save("schemacache");
                return Results.Ok();
            });
            app.On(store, "GET", Base + "SchemaCache", c =>
            {
                JObject found = caches.OfType<JObject>().FirstOrDefault(e => matches(c, e));
                return found == null ? Json.Fail("No schema cache is held for that entity.") : Json.Ok(model(found));
            });
            app.On(store, "GET", Base + "SchemaCaches", c =>
            {
                var names = c.QAll("qualifiedNames").ToList();
                Func<JObject, string> qualified = e => string.IsNullOrEmpty((string)e["SchemaName"]) ? $"[{e["EntityName"]}]" : $"[{e["SchemaName"]}].[{e["EntityName"]}]";
                return Json.Ok(new JArray(caches.OfType<JObject>().Where(e => matches(c, e) && names.Contains(qualified(e))).Select(model)));
            });
            app.On(store, "GET", Base + "Entities", c => Json.Ok(new JArray(caches.OfType<JObject>().Where(e => matches(c, e)).Select(status))));
            app.On(store, "GET", Base + "Entity", c =>
            {
                JObject found = caches.OfType<JObject>().FirstOrDefault(e => matches(c, e));
                return Json.Ok(found == null ? null : status(found));
            });
            app.On(store, "DELETE", Base, c =>
            {
                foreach (JObject old in caches.OfType<JObject>().Where(e => matches(c, e)).ToList())
                {
                    caches.Remove(old);
                }

                store.Save("schemacache");
                return Json.Ok(true);
            });
        }

        /// <summary>
        /// Favourite and recently opened reports per user (PopularUserReportsDto), in popularreports.json.
        /// </summary>
        private static void MapPopularReports(IEndpointRouteBuilder app, JsonStore store)
        {
            const string Base = "Api/PopularUserReports/";
            Func<Call, JObject> mine = c =>
            {
                JObject all = store.Map("popularreports");
                string key = (string)c.User["Id"];
                all[key] ??= new JObject { ["FavouriteReports"] = new JArray(), ["RecentlyOpenedReports"] = new JArray() };
                return (JObject)all[key];
            };
            Func<Call, Action<JObject>, IResult> change = (c, action) =>
            {
                action(mine(c));
                store.Save("popularreports");
                return Results.Ok();
            };
            int recentCount = 10;

            app.On(store, "POST", Base + "AddRecentlyOpenedReport", c => change(c, p =>
            {
                var recent = (JArray)p["RecentlyOpenedReports"];
                foreach (JToken same in recent.Where(r => (string)r == (string)c.Body).ToList())
                {
                    same.Remove();
                }

                recent.Insert(0, c.Body);
                while (recent.Count > recentCount)
                {
                    recent.RemoveAt(recent.Count - 1);
                }
            }));
            app.On(store, "POST", Base + "UpdateFavouriteReport", c => change(c, p =>
            {
                var favourites = (JArray)p["FavouriteReports"];
                string id = c.B("ReportId");
                foreach (JToken same in favourites.Where(r => (string)r == id).ToList())
                {
                    same.Remove();
                }

                if (c.B("IsFavourite") == "True" || c.B("IsFavourite") == "true")
                {
                    favourites.Add(id);
                }
            }));
            app.On(store, "GET", Base + "PopularReports", c => Json.Ok(mine(c)));
            app.On(store, "POST", Base + "ClearRecentlyOpenedReports", c => change(c, p => p["RecentlyOpenedReports"] = new JArray()));
        }
    }
}
