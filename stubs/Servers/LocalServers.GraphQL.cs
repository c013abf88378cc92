// Stand-in for the personnel GraphQL API ({frontendURL}personnelapi/): FHIR records in memory, seeded from data/fhir-store.json; queries read them, mutations change them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GraphQLParser;
using GraphQLParser.AST;
using GraphQLParser.Exceptions;

namespace Dralavan.Servers
{
    /// <summary>A field error, answered in the reply's errors array</summary>
    public sealed class GraphQLError : Exception
    {
        public GraphQLError(string message) : base(message)
        {
        }
    }

    public sealed partial class LocalServers
    {
        public const string GRAPHQL_PATH = WEB_PATH + "/personnelapi";
        /// <summary>The seed of the store, beside the program (copied to the output by Servers.csproj)</summary>
        public const string STORE_FILE = "data/fhir-store.json";

        private static readonly string[] Ended = { "completed", "cancelled", "rejected", "failed" };
        private static readonly string[] NotificationKeys = { "Measurement", "Deviation", "Message", "Task", "Reminders" };

        private readonly object storeLock = new object();
        private JsonObject store;
        private int lastId = 1000;
        private Dictionary<string, Func<JsonObject, OidcUser, JsonNode>> resolvers;

        /// <summary>The GraphQL endpoint, as the app builds it: frontendURL + "personnelapi/"</summary>
        public string GraphQLUrl => FrontendUrl + "personnelapi/";

        private void MapGraphQL()
        {
            resolvers = Resolvers();
            ResetStore();
            Map(GRAPHQL_PATH, ServeGraphQL);
        }

        /// <summary>
        /// Test and host helper: seeds the store anew from the file (default: data/fhir-store.json beside the
        /// program). In it "@N HH:MM" is the local time N days from today and "{base}" is <see cref="BaseUrl"/>.
        /// </summary>
        public void ResetStore(string file = null)
        {
            string text = File.ReadAllText(file ?? Path.Combine(AppContext.BaseDirectory, STORE_FILE)).Replace("{base}", BaseUrl);
            text = Regex.Replace(text, "\"@([+-]?\\d+)(?: (\\d\\d):(\\d\\d))?\"", m => "\"" + Stamp(new DateTimeOffset(DateTime.Today
                .AddDays(int.Parse(m.Groups[1].Value)).AddHours(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0)
                .AddMinutes(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0))) + "\"");
            lock (storeLock)
            {
                store = JsonNode.Parse(text).AsObject();
                foreach (JsonObject obs in Items("observations"))
                    Interpret(obs);
            }
        }

        /// <summary>Test and host helper: a copy of a part of the store ("tasks", "observations", "alarmRequests"...)</summary>
        public JsonNode ReadStore(string key)
        {
            lock (storeLock)
            {
                return store[key]?.DeepClone();
            }
        }

        /// <summary>Test and host helper: changes the store as the staff would (e.g. accepting an alarm)</summary>
        public void EditStore(Action<JsonObject> edit)
        {
            lock (storeLock)
            {
                edit(store);
            }
        }

        private async Task ServeGraphQL(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST")
            {
                await Write(ctx, 405, "text/plain", "POST only");
                return;
            }
            string header = ctx.Request.Headers["Authorization"] ?? "";
            OidcUser user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? CheckAccessToken(header.Substring(7).Trim()) : null;
            if (user == null)
            {
                // FhirDataLayer reads "unauthorized" (or extensions.code UNAUTHORIZED) as an auth error (code 2)
                ctx.Response.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                await WriteJson(ctx, 401, new JsonObject { ["errors"] = new JsonArray(Error("unauthorized", null, "UNAUTHORIZED")) });
                return;
            }
            string body;
            using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }
            await WriteJson(ctx, 200, ExecuteGraphQL(body, user));
        }

        /// <summary>Runs one GraphQL request ({query, operationName, variables}) for the user: the reply {data, errors}</summary>
        public JsonObject ExecuteGraphQL(string requestJson, OidcUser user)
        {
            GraphQLDocument doc;
            GraphQLOperationDefinition op;
            JsonObject vars = new JsonObject();
            try
            {
                JsonObject req = JsonNode.Parse(requestJson)?.AsObject() ?? throw new GraphQLError("Empty request");
                string query = (string)req["query"] ?? throw new GraphQLError("Missing query");
                string opName = (string)req["operationName"];
                doc = Parser.Parse(query);
                List<GraphQLOperationDefinition> ops = doc.Definitions.OfType<GraphQLOperationDefinition>().ToList();
                // With no operationName and several operations in the document, this picks the
                // first unnamed one if there is any and throws only when all are named, whereas a
                // GraphQL server rejects any request that has several operations and no
                // operationName.
                op = opName == null && ops.Count == 1 ? ops[0] : ops.FirstOrDefault(o => o.Name?.StringValue == opName)
                    ?? throw new GraphQLError("Unknown operation named \"" + opName + "\"");
                JsonObject given = req["variables"] as JsonObject;
                // Given variables are copied as they come, and not coerced to or checked against
                // their declared types. Only a missing non-null variable is rejected, while a
                // GraphQL server also refuses values of the wrong type.
                foreach (GraphQLVariableDefinition def in op.Variables?.Items ?? new List<GraphQLVariableDefinition>())
                {
                    string name = def.Variable.Name.StringValue;
                    JsonNode value = given?[name]?.DeepClone() ?? (def.DefaultValue == null ? null : Value(def.DefaultValue, vars));
                    if (value == null && def.Type is GraphQLNonNullType)
                        throw new GraphQLError("Variable \"$" + name + "\" of non-null type was not provided");
                    vars[name] = value;
                }
            }
            catch (Exception e) when (e is GraphQLError || e is GraphQLParserException || e is JsonException || e is InvalidOperationException)
            {
                return new JsonObject { ["errors"] = new JsonArray(Error(e.Message, null)) };
            }

            JsonObject data = new JsonObject();
            JsonArray errors = new JsonArray();
            lock (storeLock)
            {
                foreach (GraphQLField field in Fields(op.SelectionSet, doc))
                {
                    string name = field.Name.StringValue, key = field.Alias?.Name.StringValue ?? name;
                    try
                    {
                        // An unknown root field only nulls its own key and adds one error, while
                        // the other fields still run. A GraphQL server rejects the whole document
                        // in validation, before any field is resolved, and returns no data.
                        // Arguments are not validated against a schema either.
                        if (!resolvers.TryGetValue(name, out var resolve))
                            throw new GraphQLError("Cannot query field \"" + name + "\" on type \""
                                + (op.Operation == OperationType.Mutation ? "Mutation" : "Query") + "\"");
                        JsonObject args = new JsonObject();
                        foreach (GraphQLArgument arg in field.Arguments?.Items ?? new List<GraphQLArgument>())
                            args[arg.Name.StringValue] = Value(arg.Value, vars);
                        data[key] = Select(resolve(args, user), field.SelectionSet, doc);
                    }
                    catch (Exception e)
                    {
                        data[key] = null;
                        errors.Add(Error(e.Message, key));
                    }
                }
            }
            JsonObject reply = new JsonObject { ["data"] = data };
            if (errors.Count > 0)
                reply["errors"] = errors;
            return reply;
        }

        private static JsonObject Error(string message, string path, string code = null)
        {
            JsonObject e = new JsonObject { ["message"] = message };
            if (path != null)
                e["path"] = new JsonArray(path);
            if (code != null)
                e["extensions"] = new JsonObject { ["code"] = code };
            return e;
        }

        /// The fields of a selection set, fragments spread in place
        private static IEnumerable<GraphQLField> Fields(GraphQLSelectionSet set, GraphQLDocument doc)
        {
            foreach (ASTNode node in set?.Selections ?? new List<ASTNode>())
            {
                // Inline fragments and fragment spreads are merged without checking their type
                // condition. Directives such as @skip and @include are ignored here, though a
                // GraphQL server applies both. A spread naming a fragment that is absent from the
                // document throws from First here, rather than giving a validation error.
                IEnumerable<GraphQLField> inner = node switch
                {
                    GraphQLField f => new[] { f },
                    GraphQLInlineFragment i => Fields(i.SelectionSet, doc),
                    GraphQLFragmentSpread s => Fields(doc.Definitions.OfType<GraphQLFragmentDefinition>()
                        .First(d => d.FragmentName.Name == s.FragmentName.Name).SelectionSet, doc),
                    _ => Enumerable.Empty<GraphQLField>()
                };
                foreach (GraphQLField f in inner)
                    yield return f;
            }
        }

        /// A copy of the value holding only the requested fields (lists item by item)
        private static JsonNode Select(JsonNode value, GraphQLSelectionSet set, GraphQLDocument doc)
        {
            if (value == null || set == null || !(value is JsonObject || value is JsonArray))
                return value?.DeepClone();
            if (value is JsonArray list)
                return new JsonArray(list.Select(v => Select(v, set, doc)).ToArray());
            JsonObject result = new JsonObject();
            foreach (GraphQLField f in Fields(set, doc))
            {
                string name = f.Name.StringValue;
                // __typename always answers the fixed string "Object", where a GraphQL server
                // gives the name of the object's type. A requested field that the record lacks
                // comes back null instead of failing validation. Selections on scalars, and
                // scalars without selections, pass unchecked.
                result[f.Alias?.Name.StringValue ?? name] = name == "__typename" ? "Object" : Select(value[name], f.SelectionSet, doc);
            }
            return result;
        }

        private static JsonNode Value(GraphQLValue v, JsonObject vars)
        {
            // Literals become JSON without any check against argument types. An Int literal is
            // read as a 64-bit long, whereas a GraphQL server limits Int to 32 bits and rejects
            // larger values. Enum values become plain strings.
            return v switch
            {
                GraphQLVariable x => vars[x.Name.StringValue]?.DeepClone(),
                GraphQLBooleanValue b => JsonValue.Create(b.BoolValue),
                GraphQLIntValue i => JsonValue.Create(long.Parse(i.Value.ToString(), CultureInfo.InvariantCulture)),
                GraphQLFloatValue f => JsonValue.Create(double.Parse(f.Value.ToString(), CultureInfo.InvariantCulture)),
                GraphQLStringValue s => JsonValue.Create(s.Value.ToString()),
                GraphQLEnumValue e => JsonValue.Create(e.Name.StringValue),
                GraphQLListValue l => new JsonArray((l.Values ?? new List<GraphQLValue>()).Select(x => Value(x, vars)).ToArray()),
                GraphQLObjectValue o => new JsonObject((o.Fields ?? new List<GraphQLObjectField>())
                    .Select(f => KeyValuePair.Create(f.Name.StringValue, Value(f.Value, vars)))),
                _ => null
            };
        }

        // ---- the operations: one resolver per root field, answered from the store ----

        private Dictionary<string, Func<JsonObject, OidcUser, JsonNode>> Resolvers()
        {
            var r = new Dictionary<string, Func<JsonObject, OidcUser, JsonNode>>
            {
                ["accessiblePatients"] = (a, u) => Items("patients"),
                ["healthProviderSettings"] = (a, u) => Pid(a) == null ? null : store["providerSettings"],
                ["getPatientTasksOfTheDay"] = (a, u) => Sorted(Of("tasks", a)
                    .Where(t => Local(Time(t, "restriction.period.start")) == Local(Time(a, "date"))).Select(TaskView), "restriction.period.start"),
                ["getVideoMeetingPatientTasks"] = (a, u) => Sorted(Of("tasks", a).Where(t => t["videoMeeting"] != null
                    && InRange(Time(t, "restriction.period.start"), a, "startAtLeast", "startAtMost")).Select(TaskView), "restriction.period.start"),
                ["getCarePlansForPatient"] = (a, u) => List(Of("carePlans", a).Select(CarePlanView)),
                ["getDocuments"] = (a, u) => List(Of("documents", a)),
                ["getConcreteObservations"] = (a, u) => Sorted(Of("observations", a)
                    .Where(o => InRange(Time(o, "effectiveDateTime"), a, "from", "to")), "effectiveDateTime"),
                ["getConcreteObservationById"] = (a, u) => One("observations", a, "concreteObservationId"),
                ["getQuestionnaireByID"] = QuestionnaireJson,
                ["getPatientQuestionnaireResponses"] = (a, u) => Sorted(Of("questionnaireResponses", a)
                    .Where(q => InRange(Time(q, "authored"), a, "from", "to")).Select(ResponseView), "authored"),
                ["getQuestionnaireResponse"] = (a, u) => ResponseView(One("questionnaireResponses", a, "questionnaireResponseId")),
                ["getPatientAuditLog"] = (a, u) => Sorted(Of("auditLog", a).Where(e => InRange(Time(e, "recorded"), a, "from", "to")), "recorded"),
                ["getAssistanceRequests"] = (a, u) => Sorted(Of("assistanceRequests", a).Where(q => InRange(Time(q, "authoredOn"), a, "from", "to")
                    && (a["type"] == null || (string)a["type"] == (string)q["type"])).Select(AssistanceView), "authoredOn"),
                ["getActiveAssistanceRequest"] = (a, u) => Items("alarmRequests").LastOrDefault(t => (string)t["userName"] == u.Username
                    && !Ended.Contains((string)t["status"])),
                ["getPatientDeviceSettings"] = DeviceSettings,
                ["getCommunications"] = (a, u) => Sorted(Of("communications", a).Where(c => InRange(Time(c, "sent"), a, "from", "to")), "sent"),
                ["getRecentCommunications"] = (a, u) => List(Of("communications", a).OrderBy(c => Time(c, "sent")).TakeLast(20)),
                ["getAppDevices"] = (a, u) => List(Of("appDevices", a)),
                ["gateways"] = (a, u) => List(Of("gateways", a)),

                ["manualObservationForTask"] = ObservationForTask,
                ["appDeviceMeasurementForTask"] = ObservationForTask,
                ["createQuestionnaireResponseForTask"] = QuestionnaireResponseForTask,
                ["requestAssistance"] = RequestAssistance,
                ["setPatientPosition"] = SetPosition,
                ["registerPushSubscription"] = RegisterPush,
                ["createAppDevice"] = CreateAppDevice,
                ["updateAppDevice"] = (a, u) => AppDeviceReply(Merge(One("appDevices", a, "appDeviceId"), Input(a, "input")), a, u, "U"),
                ["deleteAppDevice"] = (a, u) => AppDeviceReply(Remove("appDevices", One("appDevices", a, "appDeviceId")), a, u, "D"),
                ["createPatientCommunication"] = CreateCommunication,
                ["markCommunicationAsReadByPatient"] = MarkRead
            };
            foreach (string key in NotificationKeys)
            {
                string setting = key == "Task" ? "reviewed" : key == "Reminders" ? "reminder" : key.ToLowerInvariant();
                r["subscribeTo" + key] = (a, u) => Notify(a, setting, key == "Reminders" ? (JsonNode)(a["remind"]?.DeepClone() ?? 0) : true);
                r["unsubscribeFrom" + key] = (a, u) => Notify(a, setting, key == "Reminders" ? (JsonNode)0 : false);
            }
            return r;
        }

        private JsonNode QuestionnaireJson(JsonObject a, OidcUser u)
        {
            JsonObject q = One("questionnaires", a, "questionnaireId", false);
            JsonObject resource = (JsonObject)q["resource"].DeepClone();
            resource["patient"] = Pid(a);
            return new JsonObject { ["id"] = (string)q["id"], ["title"] = (string)q["title"], ["json"] = resource.ToJsonString() };
        }

        /// The device reports its settings; the answer is the reported ones overridden by those the staff set
        private JsonNode DeviceSettings(JsonObject a, OidcUser u)
        {
            JsonObject reported = Input(a, "settings");
            Items("reportedDeviceSettings").Add(new JsonObject
            {
                ["userName"] = u.Username, ["time"] = Stamp(DateTimeOffset.Now), ["settings"] = reported.DeepClone()
            });
            return Merge(reported, (JsonObject)store["deviceSettings"]);
        }

        /// manualObservationForTask / appDeviceMeasurementForTask: the observation is stored and the task completed
        private JsonNode ObservationForTask(JsonObject a, OidcUser u)
        {
            string pid = Pid(a);
            JsonObject task = One("tasks", a, "taskId");
            if (!(a["observation"] is JsonObject input) || !(input["component"] is JsonArray comp) || comp.Count == 0)
                return Invalid("observation.component", "The observation has no values");
            JsonObject obs = (JsonObject)input.DeepClone();
            obs.Remove("manual");
            obs["id"] = NewId("obs");
            obs["patientId"] = pid;
            obs["taskId"] = (string)task["id"];
            obs["status"] = "final";
            obs["identifier"] ??= Template(task)?["identifier"]?.DeepClone();
            obs["code"] ??= Template(task)?["code"]?.DeepClone();
            obs["effectiveDateTime"] ??= Stamp(DateTimeOffset.Now);
            if (a["device"] != null)
                obs["device"] = a["device"].DeepClone();
            Interpret(obs);
            Items("observations").Add(obs);
            Audit(pid, u, "C", "Observation");
            Complete(task, "Observation", (string)obs["id"], u);
            return Ok();
        }

        /// The response (FHIR QuestionnaireResponse with answers) is stored and the task completed
        private JsonNode QuestionnaireResponseForTask(JsonObject a, OidcUser u)
        {
            string pid = Pid(a);
            JsonObject task = One("tasks", a, "taskId");
            if (!(a["createInput"] is JsonObject input) || !(input["item"] is JsonArray))
                return Invalid("createInput.item", "The response has no items");
            string qid = ((string)input["questionnaire"] ?? (string)task["questionnaireId"] ?? "").Replace("Questionnaire/", "");
            if (Find("questionnaires", qid) == null)
                return Invalid("createInput.questionnaire", "Unknown questionnaire " + qid);
            JsonObject qr = new JsonObject
            {
                ["id"] = NewId("qr"),
                ["patientId"] = pid,
                ["taskId"] = (string)task["id"],
                ["questionnaireId"] = qid,
                ["carePlanId"] = (string)task["carePlanId"],
                ["authored"] = (string)input["authored"] ?? Stamp(DateTimeOffset.Now),
                ["source"] = input["source"]?.DeepClone() ?? new JsonObject { ["reference"] = "Patient/" + pid },
                ["item"] = input["item"].DeepClone()
            };
            Items("questionnaireResponses").Add(qr);
            Audit(pid, u, "C", "QuestionnaireResponse");
            Complete(task, "QuestionnaireResponse", (string)qr["id"], u);
            return Ok();
        }

        /// Two generations share the name: the patient's request (patientId + assistanceRequestInput, a video
        /// meeting request) and the alarm (type + priority, the caller's own active request)
        private JsonNode RequestAssistance(JsonObject a, OidcUser u)
        {
            string now = Stamp(DateTimeOffset.Now);
            if (a.ContainsKey("assistanceRequestInput"))
            {
                string pid = Pid(a);
                JsonObject ar = (JsonObject)Input(a, "assistanceRequestInput").DeepClone();
                ar.Remove("outputTask");
                ar["id"] = NewId("ar");
                ar["patientId"] = pid;
                ar["status"] = "requested";
                ar["type"] ??= "VIDEO";
                ar["priority"] ??= "routine";
                ar["authoredOn"] = now;
                Items("assistanceRequests").Add(ar);
                Audit(pid, u, "C", "Task");
                return Ok();
            }
            string type = (string)a["type"] ?? throw new GraphQLError("Argument \"type\" is required");
            string kind = "PASIENTAPP_" + Regex.Replace(type, "([a-z])([A-Z])", "$1_$2").ToUpperInvariant();
            JsonObject inp = new JsonObject { ["type"] = new JsonObject { ["text"] = kind }, ["timestamp"] = now };
            if (type.StartsWith("video", StringComparison.OrdinalIgnoreCase))
            {
                string meeting = NewId("vn");
                inp["videoMeeting"] = new JsonObject
                {
                    ["status"] = "planned", ["meetingId"] = meeting, ["roomUrl"] = FrontendUrl + "video/" + meeting,
                    ["startDate"] = now, ["endDate"] = Stamp(DateTimeOffset.Now.AddMinutes(30))
                };
            }
            JsonObject task = new JsonObject
            {
                ["id"] = NewId("alarm"),
                ["userName"] = u.Username,
                ["status"] = "requested",
                ["intent"] = "order",
                ["priority"] = (string)a["priority"] ?? "routine",
                ["description"] = "Assistance requested by " + u.Name,
                ["input"] = new JsonArray(inp),
                ["note"] = new JsonArray()
            };
            Items("alarmRequests").Add(task);
            return new JsonObject { ["success"] = true, ["message"] = "Assistance requested", ["task"] = task.DeepClone() };
        }

        private JsonNode SetPosition(JsonObject a, OidcUser u)
        {
            JsonObject p = Input(a, "position");
            if (p["latitude"] == null || p["longitude"] == null)
                throw new GraphQLError("position needs latitude and longitude");
            Items("positions").Add(new JsonObject
            {
                ["userName"] = u.Username, ["latitude"] = p["latitude"].DeepClone(), ["longitude"] = p["longitude"].DeepClone(),
                ["time"] = Stamp(DateTimeOffset.Now)
            });
            return Ok();
        }

        private JsonNode RegisterPush(JsonObject a, OidcUser u)
        {
            JsonObject s = Input(a, "pushSubscription");
            string pushId = (string)s["pushId"] ?? throw new GraphQLError("pushSubscription needs a pushId");
            JsonArray subs = Items("pushSubscriptions");
            subs.Remove(subs.FirstOrDefault(x => (string)x["pushId"] == pushId));
            subs.Add(new JsonObject
            {
                ["userName"] = u.Username, ["deviceName"] = (string)s["deviceName"], ["os"] = (string)s["os"], ["pushId"] = pushId,
                ["registered"] = Stamp(DateTimeOffset.Now)
            });
            return Ok();
        }

        private JsonNode CreateAppDevice(JsonObject a, OidcUser u)
        {
            JsonObject dev = (JsonObject)Input(a, "input").DeepClone();
            dev["id"] = NewId("ad");
            dev["patientId"] = Pid(a);
            dev["notificationSettings"] = Merge(new JsonObject
            {
                ["measurement"] = false, ["deviation"] = false, ["message"] = false, ["reviewed"] = false, ["reminder"] = 0
            }, dev["notificationSettings"] as JsonObject);
            Items("appDevices").Add(dev);
            return AppDeviceReply(dev, a, u, "C");
        }

        private JsonNode AppDeviceReply(JsonObject dev, JsonObject a, OidcUser u, string action)
        {
            Audit(Pid(a), u, action, "Device");
            return new JsonObject { ["success"] = true, ["appDevice"] = dev.DeepClone() };
        }

        /// subscribeTo* / unsubscribeFrom*: one notification setting of the app device
        private JsonNode Notify(JsonObject a, string setting, JsonNode value)
        {
            JsonObject dev = One("appDevices", a, "appDeviceId");
            if (!(dev["notificationSettings"] is JsonObject ns))
                dev["notificationSettings"] = ns = new JsonObject();
            ns[setting] = value;
            return Ok();
        }

        private JsonNode CreateCommunication(JsonObject a, OidcUser u)
        {
            string pid = Pid(a);
            JsonObject c = (JsonObject)Input(a, "communication").DeepClone();
            if (!(c["payload"] is JsonArray payload) || payload.Count == 0)
                throw new GraphQLError("communication needs a payload");
            c["id"] = NewId("com");
            c["patientId"] = pid;
            c["status"] ??= "completed";
            c["sent"] ??= Stamp(DateTimeOffset.Now);
            c["subject"] ??= new JsonObject { ["reference"] = "Patient/" + pid };
            c["sender"] ??= new JsonObject { ["reference"] = "Patient/" + pid, ["display"] = u.Username };
            Items("communications").Add(c);
            return new JsonObject { ["success"] = true, ["communication"] = c.DeepClone() };
        }

        private JsonNode MarkRead(JsonObject a, OidcUser u)
        {
            Pid(a);
            List<JsonObject> read = (a["communicationIds"] as JsonArray ?? new JsonArray())
                .Select(id => Find("communications", (string)id, (string)a["patientId"])
                    ?? throw new GraphQLError("Communication " + id + " not found"))
                .ToList();
            foreach (JsonObject c in read)
                c["received"] ??= Stamp(DateTimeOffset.Now);
            return Ok();
        }

        // ---- views joining the store's records ----

        private JsonNode TaskView(JsonObject t)
        {
            JsonObject v = (JsonObject)t.DeepClone();
            JsonObject plan = Find("carePlans", (string)t["carePlanId"]), q = Find("questionnaires", (string)t["questionnaireId"]);
            JsonObject patient = Find("patients", (string)t["patientId"]);
            v["carePlan"] = plan == null ? null : new JsonObject { ["id"] = (string)plan["id"], ["title"] = (string)plan["title"] };
            v["questionnaire"] = q == null ? null : new JsonObject { ["id"] = (string)q["id"], ["title"] = (string)q["title"] };
            v["observation"] = Template(t)?.DeepClone();
            v["for"] = new JsonObject
            {
                ["reference"] = "Patient/" + (string)t["patientId"], ["type"] = "Patient", ["display"] = (string)patient?["name"]
            };
            return v;
        }

        private JsonNode CarePlanView(JsonObject p)
        {
            JsonObject v = (JsonObject)p.DeepClone();
            v["documents"] = new JsonArray(Items("documents").Where(d => (d["context"]?["related"] as JsonArray ?? new JsonArray())
                .Any(r => (string)r["reference"] == "CarePlan/" + (string)p["id"])).Select(d => d.DeepClone()).ToArray());
            return v;
        }

        private JsonNode AssistanceView(JsonObject ar)
        {
            JsonObject v = (JsonObject)ar.DeepClone();
            JsonObject task = Find("tasks", (string)ar["outputTaskId"]);
            v["outputTask"] = task == null ? null : TaskView(task);
            return v;
        }

        /// The response with its displayItem (question text and answers as text) and questionnaireObject
        private JsonNode ResponseView(JsonObject qr)
        {
            JsonObject q = Find("questionnaires", (string)qr["questionnaireId"]);
            JsonObject plan = Find("carePlans", (string)qr["carePlanId"]), patient = Find("patients", (string)qr["patientId"]);
            Dictionary<string, JsonObject> defs = new Dictionary<string, JsonObject>();
            Walk(q?["resource"]?["item"] as JsonArray, i => defs[(string)i["linkId"]] = i);
            JsonArray display = new JsonArray();
            Walk(qr["item"] as JsonArray, i =>
            {
                JsonObject def = defs.GetValueOrDefault((string)i["linkId"]);
                string type = (string)def?["type"] ?? (string)i["type"];
                if (type == "group" || type == "display")
                    return;
                display.Add(new JsonObject
                {
                    ["linkId"] = (string)i["linkId"], ["type"] = type, ["questionText"] = (string)def?["text"] ?? (string)i["text"],
                    ["answerText"] = new JsonArray((i["answer"] as JsonArray ?? new JsonArray()).Select(ans => (JsonNode)AnswerText(ans)).ToArray())
                });
            });
            JsonObject v = (JsonObject)qr.DeepClone();
            v["displayItem"] = display;
            v["questionnaireObject"] = q == null ? null : new JsonObject
            {
                ["id"] = (string)q["id"],
                ["title"] = (string)q["title"],
                ["carePlanObject"] = plan == null ? null : new JsonObject { ["title"] = (string)plan["title"] },
                ["patientObject"] = patient == null ? null : new JsonObject { ["name"] = patient["humanName"]?.DeepClone() }
            };
            return v;
        }

        private static void Walk(JsonArray items, Action<JsonObject> visit)
        {
            foreach (JsonObject i in (items ?? new JsonArray()).OfType<JsonObject>())
            {
                visit(i);
                Walk(i["item"] as JsonArray, visit);
                foreach (JsonObject ans in (i["answer"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    Walk(ans["item"] as JsonArray, visit);
            }
        }

        private static string AnswerText(JsonNode answer)
        {
            JsonNode v = (answer as JsonObject)?.FirstOrDefault(p => p.Key.StartsWith("value") && p.Value != null).Value;
            if (v is JsonObject coding)
                return (string)coding["display"] ?? (string)coding["code"] ?? "";
            if (v is JsonValue b && b.TryGetValue(out bool yes))
                return yes ? "Yes" : "No";
            return v is JsonValue s && s.TryGetValue(out string text) ? text : v?.ToJsonString() ?? "";
        }

        // ---- store helpers ----

        private JsonArray Items(string key)
        {
            if (!(store[key] is JsonArray a))
                store[key] = a = new JsonArray();
            return a;
        }

        private JsonObject Find(string key, string id, string pid = null)
        {
            return id == null ? null : Items(key).OfType<JsonObject>()
                .FirstOrDefault(x => (string)x["id"] == id && (pid == null || (string)x["patientId"] == pid));
        }

        /// The record whose id is the argument; of the patient in the arguments unless shared
        private JsonObject One(string key, JsonObject a, string idArg, bool ofPatient = true)
        {
            string id = (string)a[idArg] ?? throw new GraphQLError("Argument \"" + idArg + "\" is required");
            return Find(key, id, ofPatient ? Pid(a) : null)
                ?? throw new GraphQLError(char.ToUpperInvariant(key[0]) + key.Substring(1, key.Length - 2) + " " + id + " not found");
        }

        /// The patient of the arguments, which must exist
        private string Pid(JsonObject a)
        {
            string pid = (string)a["patientId"] ?? throw new GraphQLError("Argument \"patientId\" is required");
            return Items("patients").Any(p => (string)p["patientId"] == pid) ? pid : throw new GraphQLError("Patient " + pid + " not found");
        }

        private IEnumerable<JsonObject> Of(string key, JsonObject a)
        {
            string pid = Pid(a);
            return Items(key).OfType<JsonObject>().Where(x => (string)x["patientId"] == pid);
        }

        private static JsonObject Input(JsonObject a, string name)
        {
            return a[name] as JsonObject ?? throw new GraphQLError("Argument \"" + name + "\" is required");
        }

        private JsonObject Template(JsonObject task)
        {
            return Find("observationTemplates", (string)task["observationTemplateId"]);
        }

        private static JsonArray Sorted(IEnumerable<JsonNode> items, string timePath)
        {
            return List(items.OrderBy(i => Time(i, timePath) ?? DateTimeOffset.MinValue));
        }

        /// A new list of the items (store records copied)
        private static JsonArray List(IEnumerable<JsonNode> items)
        {
            return new JsonArray(items.Select(i => i.Parent == null ? i : i.DeepClone()).ToArray());
        }

        /// Copies the non-null fields of from into to (objects field by field); answers to
        private static JsonObject Merge(JsonObject to, JsonObject from)
        {
            foreach (var (key, value) in from?.ToList() ?? new List<KeyValuePair<string, JsonNode>>())
            {
                if (value is JsonObject o && to[key] is JsonObject t)
                    Merge(t, o);
                else if (value != null)
                    to[key] = value.DeepClone();
            }
            return to;
        }

        private JsonObject Remove(string key, JsonObject item)
        {
            Items(key).Remove(item);
            return item;
        }

        private void Complete(JsonObject task, string type, string id, OidcUser u)
        {
            task["status"] = "completed";
            if (!(task["output"] is JsonArray output))
                task["output"] = output = new JsonArray();
            output.Add(new JsonObject
            {
                ["type"] = new JsonObject { ["text"] = type },
                ["valueReference"] = new JsonObject { ["reference"] = type + "/" + id, ["type"] = type }
            });
            Audit((string)task["patientId"], u, "U", "Task");
        }

        private void Audit(string pid, OidcUser u, string action, string entity)
        {
            Items("auditLog").Add(new JsonObject
            {
                ["patientId"] = pid, ["action"] = action, ["recorded"] = Stamp(DateTimeOffset.Now), ["userName"] = u.Name, ["mainEntity"] = entity
            });
        }

        /// Adds the interpretation (L, N, H) to the components with a value and a reference range in the store
        private void Interpret(JsonObject obs)
        {
            foreach (JsonObject c in (obs["component"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                JsonObject range = store["referenceRanges"]?[(string)c["code"]?["coding"]?[0]?["code"] ?? ""] as JsonObject;
                double? value = (double?)c["valueQuantity"]?["value"];
                if (range == null || value == null || c["interpretation"] != null)
                    continue;
                (string code, string text) = value < ((double?)range["low"] ?? double.MinValue) ? ("L", "Low")
                    : value > ((double?)range["high"] ?? double.MaxValue) ? ("H", "High") : ("N", "Normal");
                c["interpretation"] = new JsonArray(new JsonObject
                {
                    ["coding"] = new JsonArray(new JsonObject
                    {
                        ["system"] = "http://terminology.hl7.org/CodeSystem/v3-ObservationInterpretation", ["code"] = code, ["display"] = text
                    }),
                    ["text"] = text
                });
            }
        }

        private string NewId(string prefix)
        {
            return prefix + "-" + ++lastId;
        }

        private static JsonObject Ok()
        {
            return new JsonObject { ["success"] = true, ["inputValidation"] = null };
        }

        private static JsonObject Invalid(string path, string message)
        {
            return new JsonObject
            {
                ["success"] = false,
                ["inputValidation"] = new JsonObject
                {
                    ["errors"] = new JsonArray(new JsonObject { ["path"] = path, ["message"] = message }), ["message"] = message
                }
            };
        }

        // ---- times: ISO 8601 with offset; a date alone is local midnight; ranges are [from, to) ----

        private static string Stamp(DateTimeOffset t)
        {
            return t.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        private static DateTimeOffset? Time(JsonNode node, string path)
        {
            foreach (string part in path.Split('.'))
                node = node?[part];
            return node is JsonValue v && v.TryGetValue(out string s) && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal, out DateTimeOffset t) ? t : null;
        }

        private static DateTime? Local(DateTimeOffset? t)
        {
            return t?.LocalDateTime.Date;
        }

        private static bool InRange(DateTimeOffset? t, JsonObject a, string from, string to)
        {
            DateTimeOffset? f = Time(a, from), e = Time(a, to);
            return t != null && (f == null || t >= f) && (e == null || t < e);
        }
    }
}
