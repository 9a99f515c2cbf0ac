// Stand-in for the app's REST back end (App.ApiEndpointUrl = server + "/dev/"): in-memory profiles, squads, invitations, chat, smoke, check-ins and devices.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveLia.Server
{
    public class Profile
    {
        public string Guid { get; set; }
        public string CognitoId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public DateTime? ServiceDate { get; set; }
        public string Rank { get; set; }
    }

    public class Squad
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        [JsonIgnore]
        public List<SquadMember> Members { get; } = new List<SquadMember>();
    }

    public class SquadMember
    {
        public string UserGuid { get; set; }
        public string Nickname { get; set; }
    }

    public class Invitation
    {
        public string SquadGuid { get; set; }
        public string Email { get; set; }
        public string InvitedBy { get; set; }
    }

    public class ChatMessage
    {
        public int Sequence { get; set; }
        public string SquadGuid { get; set; }
        public string UserGuid { get; set; }
        public string UserNickname { get; set; }
        public string Message { get; set; }
        public string MessageType { get; set; }
        public DateTime Created { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public class CheckIn
    {
        [JsonIgnore]
        public string SquadGuid { get; set; }
        public string UserGuid { get; set; }
        public string Nickname { get; set; }
        public DateTime CheckTime { get; set; }
    }

    public class DeviceToken
    {
        public string Type { get; set; }
        public string Token { get; set; }
    }

    public class Store
    {
        public object Gate { get; } = new object();
        public Dictionary<string, string> Accounts { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Codes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> AccessTokens { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> RefreshTokens { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> IdTokens { get; } = new Dictionary<string, string>();
        public Dictionary<string, Profile> Profiles { get; } = new Dictionary<string, Profile>();
        public Dictionary<string, Squad> Squads { get; } = new Dictionary<string, Squad>();
        public List<Invitation> Invitations { get; } = new List<Invitation>();
        public Dictionary<string, List<ChatMessage>> Messages { get; } = new Dictionary<string, List<ChatMessage>>();
        public List<CheckIn> CheckIns { get; } = new List<CheckIn>();
        public Dictionary<string, DeviceToken> Devices { get; } = new Dictionary<string, DeviceToken>();
        public int Logouts { get; set; }
        public int MessageReads { get; set; }
        public TimeSpan ClockOffset { get; set; }

        public DateTime Now => DateTime.UtcNow + ClockOffset;
    }

    internal static class BackEnd
    {
        private static readonly IResult Empty = StandInServer.Json(new { }), Bad = Results.BadRequest(), Missing = Results.NotFound(), Forbidden = Results.StatusCode(403);

        public static void Map(WebApplication app, Store s)
        {
            MapBody(app, "/dev/user/device", s, b =>
            {
                s.Devices[b["user"]] = new DeviceToken { Type = Get(b, "type") ?? "", Token = Get(b, "token") ?? "" };
                return Empty;
            }, "user");

            MapQuery(app, "/dev/user", s, q =>
            {
                var cognito = q("cognito");
                if (string.IsNullOrEmpty(cognito))
                {
                    return Bad;
                }
                var profile = s.Profiles.Values.FirstOrDefault(p => p.CognitoId == cognito);
                if (profile == null)
                {
                    if (!s.Accounts.TryGetValue(cognito, out var email))
                    {
                        return Missing;
                    }
                    profile = new Profile { Guid = System.Guid.NewGuid().ToString(), CognitoId = cognito, Email = email };
                    s.Profiles[profile.Guid] = profile;
                }
                return StandInServer.Json(profile);
            });

            MapBody(app, "/dev/user", s, b =>
            {
                if (!s.Profiles.TryGetValue(b["user"], out var p))
                {
                    return Missing;
                }
                DateTime? date = null;
                var text = Get(b, "serviceDate");
                if (!string.IsNullOrEmpty(text))
                {
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d))
                    {
                        return Bad;
                    }
                    date = d;
                }
                p.Name = Get(b, "name") ?? p.Name;
                p.Email = Get(b, "email") ?? p.Email;
                p.City = Get(b, "city") ?? p.City;
                p.State = Get(b, "state") ?? p.State;
                p.Rank = Get(b, "rank") ?? p.Rank;
                p.ServiceDate = b.ContainsKey("serviceDate") ? date : p.ServiceDate;
                return Empty;
            }, "user");

            MapQuery(app, "/dev/squad/messages", s, q =>
            {
                var squad = q("squad");
                var after = q("after");
                s.MessageReads++;
                var from = 0;
                if (!string.IsNullOrEmpty(after) && !int.TryParse(after, out from))
                {
                    return Bad;
                }
                var list = s.Messages.TryGetValue(squad ?? "", out var m) ? m.Where(x => x.Sequence > from) : Enumerable.Empty<ChatMessage>();
                return StandInServer.Json(list);
            });

            MapBody(app, "/dev/squad/message", s, b =>
                Append(s, b, "chat", b["message"], null, null), "user", "squad", "message");

            MapBody(app, "/dev/squad/smoke", s, b =>
            {
                var smoke = b["smoke"].ToLowerInvariant();
                if (smoke == "white")
                {
                    return Append(s, b, smoke, "White smoke", null, null);
                }
                if (smoke == "red")
                {
                    return Append(s, b, smoke, "Red smoke", Number(Get(b, "latitude")), Number(Get(b, "longitude")));
                }
                return Bad;
            }, "user", "squad", "smoke");

            MapQuery(app, "/dev/squad/invitations", s, q =>
            {
                var user = q("user");
                if (!s.Profiles.TryGetValue(user ?? "", out var p) || string.IsNullOrEmpty(p.Email))
                {
                    return StandInServer.Json(Array.Empty<Squad>());
                }
                var ids = s.Invitations.Where(i => Same(i.Email, p.Email)).Select(i => i.SquadGuid).Distinct();
                return StandInServer.Json(ids.Where(s.Squads.ContainsKey).Select(id => s.Squads[id]));
            });

            MapQuery(app, "/dev/squad", s, q =>
            {
                var squad = q("squad");
                var user = q("user");
                if (!string.IsNullOrEmpty(squad))
                {
                    return StandInServer.Json(s.Squads.TryGetValue(squad, out var sq) ? sq.Members : new List<SquadMember>());
                }
                if (!string.IsNullOrEmpty(user))
                {
                    return StandInServer.Json(s.Squads.Values.Where(x => x.Members.Any(m => m.UserGuid == user)));
                }
                return Bad;
            });

            MapBody(app, "/dev/squad", s, b => Operation(s, b), "operation", "user");

            MapBody(app, "/dev/squad/checkin", s, b =>
            {
                var member = Member(s, b["squad"], b["user"]);
                if (member == null)
                {
                    return Forbidden;
                }
                s.CheckIns.Add(new CheckIn { SquadGuid = b["squad"], UserGuid = member.UserGuid, Nickname = member.Nickname, CheckTime = s.Now });
                return Empty;
            }, "user", "squad");

            MapQuery(app, "/dev/squad/checkin", s, q =>
            {
                var squad = q("squad");
                if (string.IsNullOrEmpty(squad))
                {
                    return Bad;
                }
                var members = s.Squads.TryGetValue(squad, out var sq) ? sq.Members : new List<SquadMember>();
                var list = members
                    .Select(m => (m, last: s.CheckIns.LastOrDefault(x => x.SquadGuid == squad && x.UserGuid == m.UserGuid)))
                    .Where(x => x.last != null)
                    .Select(x => new CheckIn { UserGuid = x.m.UserGuid, Nickname = x.m.Nickname, CheckTime = x.last.CheckTime });
                return StandInServer.Json(list);
            });
        }

        private static IResult Operation(Store s, Dictionary<string, string> b)
        {
            var user = b["user"];
            var op = b["operation"];
            var nickname = Get(b, "nickname");
            var found = s.Profiles.TryGetValue(user, out var p);
            if (op == "create")
            {
                if (string.IsNullOrEmpty(Get(b, "name")))
                {
                    return Bad;
                }
                if (!found)
                {
                    return Missing;
                }
                var created = new Squad { Guid = System.Guid.NewGuid().ToString(), Name = b["name"] };
                created.Members.Add(new SquadMember { UserGuid = user, Nickname = nickname ?? "" });
                s.Squads[created.Guid] = created;
                s.Messages[created.Guid] = new List<ChatMessage>();
                return StandInServer.Json(created);
            }
            var id = Get(b, "squad");
            var invited = op == "invite" ? Get(b, "email")?.Trim() : p?.Email;
            if (!new[] { "invite", "join", "decline", "leave", "nickname" }.Contains(op) || string.IsNullOrEmpty(id)
                || (op == "invite" && string.IsNullOrEmpty(invited)) || (op == "nickname" && nickname == null))
            {
                return Bad;
            }
            var member = Member(s, id, user);
            if (!s.Squads.TryGetValue(id, out var squad) || (op == "join" && !found) || (op == "nickname" && member == null))
            {
                return Missing;
            }
            if (op == "invite" && !s.Invitations.Any(i => i.SquadGuid == id && Same(i.Email, invited)))
            {
                s.Invitations.Add(new Invitation { SquadGuid = id, Email = invited, InvitedBy = user });
            }
            if (op == "join" || op == "decline")
            {
                s.Invitations.RemoveAll(i => i.SquadGuid == id && Same(i.Email, invited));
            }
            if (op == "join" && member == null)
            {
                squad.Members.Add(new SquadMember { UserGuid = user, Nickname = nickname ?? "" });
            }
            else if (op == "join" || op == "nickname")
            {
                member.Nickname = nickname ?? member.Nickname;
            }
            if (op == "leave")
            {
                squad.Members.RemoveAll(m => m.UserGuid == user);
            }
            return Empty;
        }

        private static IResult Append(Store s, Dictionary<string, string> b, string type, string text, double? lat, double? lon)
        {
            var member = Member(s, b["squad"], b["user"]);
            if (member == null)
            {
                return Forbidden;
            }
            var list = s.Messages[b["squad"]];
            list.Add(new ChatMessage
            {
                Sequence = list.Count == 0 ? 1 : list[list.Count - 1].Sequence + 1,
                SquadGuid = b["squad"],
                UserGuid = member.UserGuid,
                UserNickname = member.Nickname,
                Message = text,
                MessageType = type,
                Created = s.Now,
                Latitude = lat,
                Longitude = lon
            });
            return Empty;
        }

        private static SquadMember Member(Store s, string squad, string user)
        {
            return s.Squads.TryGetValue(squad, out var q) ? q.Members.FirstOrDefault(m => m.UserGuid == user) : null;
        }

        private static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static double? Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        }

        internal static string Query(HttpContext c, string key)
        {
            var v = c.Request.Query[key];
            return v.Count == 0 ? null : v[0];
        }

        private static string Get(Dictionary<string, string> b, string key)
        {
            return b.TryGetValue(key, out var v) ? v : null;
        }

        private static IResult Locked(Store s, Func<IResult> work)
        {
            lock (s.Gate)
            {
                return work();
            }
        }

        private static void MapQuery(WebApplication app, string path, Store s, Func<Func<string, string>, IResult> work)
        {
            app.MapGet(path, (HttpContext c) => Locked(s, () => work(key => Query(c, key))));
        }

        private static void MapBody(WebApplication app, string path, Store s, Func<Dictionary<string, string>, IResult> work, params string[] required)
        {
            app.MapPost(path, (Func<HttpContext, Task<IResult>>)(c => Body(c, s, work, required)));
        }

        private static async Task<IResult> Body(HttpContext c, Store s, Func<Dictionary<string, string>, IResult> work, params string[] required)
        {
            var body = new Dictionary<string, string>();
            try
            {
                using var doc = await JsonDocument.ParseAsync(c.Request.Body);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    return Bad;
                }
                foreach (var prop in doc.RootElement.EnumerateObject())
                {
                    var v = prop.Value;
                    body[prop.Name] = v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
                }
            }
            catch (JsonException)
            {
                return Bad;
            }
            if (required.Any(k => string.IsNullOrEmpty(Get(body, k))))
            {
                return Bad;
            }
            return Locked(s, () => work(body));
        }
    }
}
