// Stand-in for the game's web back end (the "admintools" PHP pages that DataAccess calls),
// not the real server. It keeps its own in-memory tables and computes every reply from what was
// stored before, in the format the callers in src/ parse (DataLogic.cs mostly):
//   records are split by '|', fields by ';' or ':'; a POST page answers one integer
//   (DataAccess.PostData), usually the rows it changed or the id it assigned.
// Rules the scripts imply, not written down anywhere else:
//   - users: every computer (add_computer) and every registered player gets a user id;
//   - "shared" maps (get_maps show_shared=1) are the other users' maps; get_map and get_map_id
//     look in the user's own maps first, then in every map by name (lowest id first);
//   - tutorial maps are the stored maps whose name starts with "Tutorial" or is "T" and digits
//     (T1-T5, as PlayerMapLoader names the tutorial situations); get_map_id with user_id=-15
//     (DataLogic.LoadMap "show it as a tutorial played") looks among them;
//   - a map's key hash (get_map_key) is the MD5 of its id and the data it was first added with;
//     the scripts turn it into the five-digit key themselves and check it (LoadMapForPlayer);
//   - event times are stored as the integers the scripts send (half-seconds: time * 2);
//   - override / dump (always 0 from the scripts) are accepted and ignored.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Admintools
{
    public class Backend
    {
        /// <summary>The situations, in the order of get_situation_diff and of the evaluations string.</summary>
        public static readonly string[] Situations = { "A1", "A2", "B1", "B2", "B3", "C1", "C2", "C3", "D1", "D2", "E1", "F1", "F2", "G1", "H1", "J1", "K1", "K2", "L1", "L2", "L3", "L4", "M1", "N1", "N2" };

        /// <summary>DataLogic.LoadMap asks get_map_id with this user id for a tutorial map.</summary>
        public const int TUTORIAL_USER = -15;

        private const string ERROR = "ERROR";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private class Computer
        {
            public string ComputerId;
            public int UserId;
        }

        private class Player
        {
            public int Id, UserId;
            public string Name, Pin;
        }

        private class Map
        {
            public int Id, UserId;
            public string Name, Data, KeyHash;
            public Dictionary<string, int> Situations;
        }

        private class Session
        {
            public int Id, UserId, MapId;
            public string Nickname;
            public long StartTime;
            public int Fps = -1;
            public int Evaluation = -1;     // update_session_evaluation (0-10, by a person)
            public string Evaluations;      // update_session_evaluations ("success/count;..." x 25)
        }

        private class Event
        {
            public int Id, SessionId, Time;
            public string Owner, Data;
            public float PosX, PosZ, Rotation;
        }

        private class Answer
        {
            public int Id, SessionId, Value;
            public string Situation;
        }

        private readonly List<Computer> computers = new List<Computer>();
        private readonly List<Player> players = new List<Player>();
        private readonly List<Map> maps = new List<Map>();
        private readonly List<Session> sessions = new List<Session>();
        private readonly List<Event> events = new List<Event>();
        private readonly List<Answer> answers = new List<Answer>();
        private int nextUserId = 1, nextPlayerId = 1, nextMapId = 1, nextSessionId = 1, nextEventId = 1, nextAnswerId = 1;

        /// <summary>The reply of a page, or null when there is no such page.</summary>
        public string Handle(string page, Dictionary<string, string> args)
        {
            switch (page)
            {
                // computers and users
                case "computer_exists": return FindComputer(Arg(args, "computer_id")) != null ? "1" : "0";
                case "computer_user": return ComputerUser(args);
                case "add_computer": return AddComputer(args);
                // players
                case "player_exists": return FindPlayer(Arg(args, "player_name")) != null ? "1" : "0";
                case "get_player_id": return GetPlayerId(args);
                case "register_player": return RegisterPlayer(args);
                // maps
                case "map_exists": return FindOwnMap(Int(args, "user_id"), Arg(args, "map_name")) != null ? "1" : "0";
                case "add_map": return AddMap(args);
                case "update_map": return UpdateMap(args);
                case "get_map_id": return GetMapId(args);
                case "get_map": return MapData(LookUpMap(Int(args, "user_id"), Arg(args, "map_name")));
                case "get_map_for_player": return MapData(FindMap(Int(args, "map_id")));
                case "download_map_data": return MapData(FindMap(Int(args, "map_id")));
                case "get_map_key": return GetMapKey(args);
                case "get_maps": return GetMaps(args);
                case "get_tutorial_maps": return GetTutorialMaps();
                case "update_map_situations": return UpdateMapSituations(args);
                // sessions
                case "get_time": return Now().ToString(Inv);
                case "add_session": return AddSession(args);
                case "get_session_time": return GetSessionTime(args);
                case "get_session_nickname": return GetSessionNickname(args);
                case "map_completed": return MapCompleted(args);
                case "get_map_players": return GetMapPlayers(args);
                case "get_player_sessions": return GetPlayerSessions(args);
                case "get_play_count": return GetPlayCount(args);
                case "update_fps": return UpdateFps(args);
                // events
                case "report_event": return ReportEvent(args);
                case "get_events": return GetEvents(args);
                case "get_events_for_map": return GetEventsForMap(args);
                // answers and evaluations
                case "submit_answer": return SubmitAnswer(args);
                case "update_session_evaluation": return UpdateSessionEvaluation(args);
                case "update_session_evaluations": return UpdateSessionEvaluations(args);
                case "get_session_evaluation": return GetSessionEvaluation(args);
                case "get_player_score": return GetPlayerScore(args);
                case "get_situation_diff": return GetSituationDiff();
                default: return null;
            }
        }

        #region computers and players

        private string ComputerUser(Dictionary<string, string> args)
        {
            Computer computer = FindComputer(Arg(args, "computer_id"));
            return computer == null ? "-1" : computer.UserId.ToString(Inv);
        }

        private string AddComputer(Dictionary<string, string> args)
        {
            string id = Arg(args, "computer_id");
            if (id.Length == 0 || FindComputer(id) != null)
                return "0";
            computers.Add(new Computer
            {
                ComputerId = id,
                UserId = nextUserId++
            });
            return "1";
        }

        private string GetPlayerId(Dictionary<string, string> args)
        {
            Player player = FindPlayer(Arg(args, "player_name"));
            if (player == null || player.Pin != Arg(args, "pin"))
                return "-1";
            return player.Id.ToString(Inv) + "|" + player.UserId.ToString(Inv);
        }

        private string RegisterPlayer(Dictionary<string, string> args)
        {
            string name = Arg(args, "player_name");
            if (name.Length == 0 || FindPlayer(name) != null)
                return "0";
            players.Add(new Player { Id = nextPlayerId++, UserId = nextUserId++, Name = name, Pin = Arg(args, "pin") });
            return "1";
        }

        private Computer FindComputer(string computerId)
        {
            return computers.Find(c => c.ComputerId == computerId);
        }

        private Player FindPlayer(string name)
        {
            return players.Find(p => p.Name == name);
        }

        #endregion

        #region maps

        private string AddMap(Dictionary<string, string> args)
        {
            int userId = Int(args, "user_id");
            string name = Arg(args, "map_name");
            if (userId == -1 || name.Length == 0 || FindOwnMap(userId, name) != null)
                return "0";
            Map map = new Map { Id = nextMapId++, UserId = userId, Name = name, Data = Arg(args, "map_data") };
            map.KeyHash = Md5(map.Id.ToString(Inv) + ";" + map.Data);
            maps.Add(map);
            return "1";
        }

        private string UpdateMap(Dictionary<string, string> args)
        {
            Map map = FindOwnMap(Int(args, "user_id"), Arg(args, "map_name"));
            if (map == null)
                return "0";
            map.Data = Arg(args, "map_data");
            return "1";
        }

        private string GetMapId(Dictionary<string, string> args)
        {
            int userId = Int(args, "user_id");
            string name = Arg(args, "map_name");
            Map map = userId == TUTORIAL_USER
                ? maps.Find(m => m.Name == name && IsTutorial(m))
                : LookUpMap(userId, name);
            return map == null ? "-1" : map.Id.ToString(Inv);
        }

        private string GetMapKey(Dictionary<string, string> args)
        {
            Map map = FindMap(Int(args, "map_id"));
            return map == null ? ERROR : map.KeyHash;
        }

        private string GetMaps(Dictionary<string, string> args)
        {
            int userId = Int(args, "user_id");
            List<string> names = new List<string>();
            foreach (Map map in maps)
                if (map.UserId == userId)
                    names.Add(map.Name);
            if (Int(args, "show_shared") == 1)
            {
                foreach (Map map in maps)
                    if (map.UserId != userId && !names.Contains(map.Name))
                        names.Add(map.Name);
            }
            return string.Join("|", names.ToArray());
        }

        private string GetTutorialMaps()
        {
            List<string> names = new List<string>();
            foreach (Map map in maps)
                if (IsTutorial(map) && !names.Contains(map.Name))
                    names.Add(map.Name);
            return string.Join("|", names.ToArray());
        }

        private string UpdateMapSituations(Dictionary<string, string> args)
        {
            Map map = FindMap(Int(args, "map_id"));
            if (map == null)
                return "0";
            map.Situations = new Dictionary<string, int>();
            foreach (string situation in Situations)
            {
                string name = situation.ToLowerInvariant();
                if (args.ContainsKey(name))
                    map.Situations[situation] = Int(args, name);
            }
            return "1";
        }

        private static string MapData(Map map)
        {
            return map == null ? ERROR : map.Data;
        }

        private static bool IsTutorial(Map map)
        {
            string name = map.Name;
            if (name.StartsWith("Tutorial", StringComparison.OrdinalIgnoreCase))
                return true;
            if (name.Length < 2 || name[0] != 'T')
                return false;
            for (int i = 1; i < name.Length; i++)
                if (!char.IsDigit(name[i]))
                    return false;
            return true;
        }

        private Map FindMap(int id)
        {
            return maps.Find(m => m.Id == id);
        }

        private Map FindOwnMap(int userId, string name)
        {
            return maps.Find(m => m.UserId == userId && m.Name == name);
        }

        // the user's own map of that name, else any map of that name (a shared or tutorial map)
        private Map LookUpMap(int userId, string name)
        {
            Map map = FindOwnMap(userId, name);
            return map != null ? map : maps.Find(m => m.Name == name);
        }

        #endregion

        #region sessions

        private string AddSession(Dictionary<string, string> args)
        {
            int mapId = Int(args, "map_id");
            if (FindMap(mapId) == null)
                return "0";
            long start;
            if (!long.TryParse(Arg(args, "start_time"), NumberStyles.Integer, Inv, out start))
                start = Now();
            Session session = new Session
            {
                Id = nextSessionId++,
                UserId = Int(args, "user_id"),
                MapId = mapId,
                StartTime = start,
                Nickname = Arg(args, "nickname")
            };
            sessions.Add(session);
            return session.Id.ToString(Inv);
        }

        private string GetSessionTime(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            return session == null ? ERROR : session.StartTime.ToString(Inv);
        }

        // nickname;age;?;gender;play group;sub sample (SituationsExtractor reads these six fields);
        // the scripts only ever send the nickname, so the others are empty
        private string GetSessionNickname(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "sess_id"));
            return session == null ? ERROR : session.Nickname + ";;;;;";
        }

        private string MapCompleted(Dictionary<string, string> args)
        {
            int sessionId = Int(args, "session_id");
            int count = 0;
            foreach (Event e in events)
                if (e.SessionId == sessionId && e.Data == "LC") // EventReporter.LEVEL_COMPLETED_MESSAGE
                    count++;
            return count.ToString(Inv);
        }

        // userID:nickname|... for every user with a session on the map (nickname of the latest one)
        private string GetMapPlayers(Dictionary<string, string> args)
        {
            int mapId = Int(args, "map_id");
            SortedDictionary<int, string> names = new SortedDictionary<int, string>();
            foreach (Session session in sessions)
                if (session.MapId == mapId)
                    names[session.UserId] = session.Nickname;
            List<string> records = new List<string>();
            foreach (KeyValuePair<int, string> pair in names)
                records.Add(pair.Key.ToString(Inv) + ":" + pair.Value);
            return string.Join("|", records.ToArray());
        }

        // sessionID:startTime|...
        private string GetPlayerSessions(Dictionary<string, string> args)
        {
            int mapId = Int(args, "map_id");
            int userId = Int(args, "player_id");
            List<string> records = new List<string>();
            foreach (Session session in sessions)
                if (session.MapId == mapId && session.UserId == userId)
                    records.Add(session.Id.ToString(Inv) + ":" + session.StartTime.ToString(Inv));
            return string.Join("|", records.ToArray());
        }

        // mapID;count|... over the user's sessions
        private string GetPlayCount(Dictionary<string, string> args)
        {
            int userId = Int(args, "player_id");
            SortedDictionary<int, int> counts = new SortedDictionary<int, int>();
            foreach (Session session in sessions)
            {
                if (session.UserId != userId)
                    continue;
                int count;
                counts.TryGetValue(session.MapId, out count);
                counts[session.MapId] = count + 1;
            }
            List<string> records = new List<string>();
            foreach (KeyValuePair<int, int> pair in counts)
                records.Add(pair.Key.ToString(Inv) + ";" + pair.Value.ToString(Inv));
            return string.Join("|", records.ToArray());
        }

        private string UpdateFps(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            if (session == null)
                return "0";
            session.Fps = Int(args, "fps");
            return "1";
        }

        private Session FindSession(int id)
        {
            return sessions.Find(s => s.Id == id);
        }

        #endregion

        #region events

        // owner, pos_x, pos_z, rot, time, data: one '|'-ended list each, all for session_id.
        // Answers the number of events stored.
        private string ReportEvent(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            if (session == null)
                return "0";
            string[] owners = List(args, "owner");
            string[] xs = List(args, "pos_x");
            string[] zs = List(args, "pos_z");
            string[] rots = List(args, "rot");
            string[] times = List(args, "time");
            string[] datas = List(args, "data");
            int count = Math.Min(Math.Min(Math.Min(owners.Length, xs.Length), Math.Min(zs.Length, rots.Length)), Math.Min(times.Length, datas.Length));
            for (int i = 0; i < count; i++)
            {
                events.Add(new Event
                {
                    Id = nextEventId++,
                    SessionId = session.Id,
                    Owner = owners[i],
                    PosX = (float)Number(xs[i]),
                    PosZ = (float)Number(zs[i]),
                    Rotation = (float)Number(rots[i]),
                    Time = (int)Math.Round(Number(times[i]), MidpointRounding.AwayFromZero),
                    Data = datas[i]
                });
            }
            return count.ToString(Inv);
        }

        // time;owner;posX;posZ;rotation;data|... of a session, by time
        private string GetEvents(Dictionary<string, string> args)
        {
            int sessionId = Int(args, "session_id");
            List<Event> found = events.FindAll(e => e.SessionId == sessionId);
            found.Sort((a, b) => a.Time != b.Time ? a.Time.CompareTo(b.Time) : a.Id.CompareTo(b.Id));
            List<string> records = new List<string>();
            foreach (Event e in found)
                records.Add(string.Join(";", new string[] { e.Time.ToString(Inv), e.Owner, F(e.PosX), F(e.PosZ), F(e.Rotation), e.Data }));
            return string.Join("|", records.ToArray());
        }

        // eventID;sessID;owner;posX;posZ;rotation;time;data;userID;mapID|... of the map's sessions
        // with sess_from <= id <= sess_to, by session then time
        private string GetEventsForMap(Dictionary<string, string> args)
        {
            int mapId = Int(args, "map_id");
            int from = Int(args, "sess_from", int.MinValue);
            int to = Int(args, "sess_to", int.MaxValue);
            List<string> records = new List<string>();
            foreach (Session session in sessions)
            {
                if (session.MapId != mapId || session.Id < from || session.Id > to)
                    continue;
                List<Event> found = events.FindAll(e => e.SessionId == session.Id);
                found.Sort((a, b) => a.Time != b.Time ? a.Time.CompareTo(b.Time) : a.Id.CompareTo(b.Id));
                foreach (Event e in found)
                    records.Add(string.Join(";", new string[] {
                        e.Id.ToString(Inv), session.Id.ToString(Inv), e.Owner, F(e.PosX), F(e.PosZ), F(e.Rotation),
                        e.Time.ToString(Inv), e.Data, session.UserId.ToString(Inv), session.MapId.ToString(Inv) }));
            }
            return string.Join("|", records.ToArray());
        }

        #endregion

        #region answers and evaluations

        private string SubmitAnswer(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            if (session == null)
                return "0";
            Answer answer = new Answer { Id = nextAnswerId++, SessionId = session.Id, Situation = Arg(args, "situation"), Value = Int(args, "answer") };
            answers.Add(answer);
            return answer.Id.ToString(Inv);
        }

        private string UpdateSessionEvaluation(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            if (session == null)
                return "0";
            session.Evaluation = Int(args, "evaluation");
            return "1";
        }

        private string UpdateSessionEvaluations(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            if (session == null)
                return "0";
            session.Evaluations = Arg(args, "evaluations");
            return "1";
        }

        // the rating a person gave (0-10), empty when none
        private string GetSessionEvaluation(Dictionary<string, string> args)
        {
            Session session = FindSession(Int(args, "session_id"));
            if (session == null)
                return ERROR;
            return session.Evaluation < 0 ? string.Empty : session.Evaluation.ToString(Inv);
        }

        // share of the user's situation checks that succeeded, over all their evaluated sessions;
        // empty when there are none (the scripts then take 0.5)
        private string GetPlayerScore(Dictionary<string, string> args)
        {
            int userId = Int(args, "player_id");
            int success = 0, count = 0;
            foreach (Session session in sessions)
            {
                if (session.UserId != userId)
                    continue;
                int[,] scores = Scores(session);
                for (int i = 0; i < Situations.Length; i++)
                {
                    success += scores[i, 0];
                    count += scores[i, 1];
                }
            }
            return count == 0 ? string.Empty : ((double)success / count).ToString("0.####", Inv);
        }

        // for each situation (in Situations order, ';'-separated): the share of its checks that
        // failed, over every evaluated session; empty when it was never checked (the scripts take 0.5)
        private string GetSituationDiff()
        {
            int[] success = new int[Situations.Length];
            int[] count = new int[Situations.Length];
            foreach (Session session in sessions)
            {
                int[,] scores = Scores(session);
                for (int i = 0; i < Situations.Length; i++)
                {
                    success[i] += scores[i, 0];
                    count[i] += scores[i, 1];
                }
            }
            string[] fields = new string[Situations.Length];
            for (int i = 0; i < Situations.Length; i++)
                fields[i] = count[i] == 0 ? string.Empty : (1.0 - (double)success[i] / count[i]).ToString("0.####", Inv);
            return string.Join(";", fields);
        }

        // the "success/count" pairs of update_session_evaluations, by situation
        private static int[,] Scores(Session session)
        {
            int[,] scores = new int[Situations.Length, 2];
            if (string.IsNullOrEmpty(session.Evaluations))
                return scores;
            string[] fields = session.Evaluations.Split(';');
            for (int i = 0; i < fields.Length && i < Situations.Length; i++)
            {
                string[] pair = fields[i].Split('/');
                int success, count;
                if (pair.Length == 2 && int.TryParse(pair[0], NumberStyles.Integer, Inv, out success)
                    && int.TryParse(pair[1], NumberStyles.Integer, Inv, out count) && count > 0)
                {
                    scores[i, 0] = success;
                    scores[i, 1] = count;
                }
            }
            return scores;
        }

        #endregion

        #region helpers

        private static string Arg(Dictionary<string, string> args, string name)
        {
            string value;
            return args.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static int Int(Dictionary<string, string> args, string name, int otherwise = -1)
        {
            int value;
            return int.TryParse(Arg(args, name), NumberStyles.Integer, Inv, out value) ? value : otherwise;
        }

        private static string[] List(Dictionary<string, string> args, string name)
        {
            return Arg(args, name).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // the scripts format with their own culture ("###.00"), so a decimal comma is taken too
        private static double Number(string text)
        {
            double value;
            return double.TryParse(text.Replace(',', '.'), NumberStyles.Float, Inv, out value) ? value : 0;
        }

        private static string F(float value)
        {
            return value.ToString(Inv);
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        #endregion
    }
}
