// Stands in for the app's JSON web service: in-memory data and the behaviour of every call ServiceHandler makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using GalriVel;

namespace Backend
{
    partial class Service
    {
        // Membership status bytes, as DBEnums.MembershipStatus numbers them.
        const byte Requested = 1, Confirmed = 2, Admin = 4, Invited = 5, Creator = 6;

        class Member
        {
            public byte Status;
            public bool Notify = true;
            public long Since;
        }

        class GoalRec
        {
            public int? UserId;
            public int? GroupId;
            public GoalSettings G;
        }

        class MRec
        {
            public Measurement M;
            public DateTime Start, End, Sync;
        }

        // Goal type (DBEnums.GoalType) -> the measurement type ids the app sends (Converter.ToMeasurementType of
        // the app's stored types): CalorieBurn -> 1 (calories), Hydration -> 2, Sleep -> 8, Steps -> 4.
        static readonly Dictionary<int, short[]> GoalMeasures = new Dictionary<int, short[]>
        {
            { 1, new short[] { 1 } }, { 2, new short[] { 2 } }, { 3, new short[] { 8 } }, { 4, new short[] { 4 } }
        };

        readonly Dictionary<int, User> users = new Dictionary<int, User>();
        readonly Dictionary<int, string> tempPasswords = new Dictionary<int, string>();
        readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
        readonly HashSet<(int, int)> friends = new HashSet<(int, int)>();
        readonly HashSet<(int From, int To)> requests = new HashSet<(int, int)>();
        readonly Dictionary<int, Population> groups = new Dictionary<int, Population>();
        readonly Dictionary<(int Group, int User), Member> members = new Dictionary<(int, int), Member>();
        readonly List<GoalRec> goals = new List<GoalRec>();
        readonly List<MRec> measures = new List<MRec>();
        readonly List<Notification> notifications = new List<Notification>();
        readonly List<NotificationMessage> inbox = new List<NotificationMessage>();
        readonly List<BoardPost> board = new List<BoardPost>();
        readonly Dictionary<int, NotificationSetting> notificationSettings = new Dictionary<int, NotificationSetting>();
        readonly Dictionary<(int, string), Alarm> alarms = new Dictionary<(int, string), Alarm>();
        readonly Dictionary<int, Alarm> lastAlarms = new Dictionary<int, Alarm>();
        readonly Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();
        readonly List<JObject> supportRequests = new List<JObject>();
        readonly Random random = new Random();
        int nextUser, nextDevice, nextGroup, nextGoal;
        long nextMeasurement, nextNotification, nextPost, nextSeq;

        public Service()
        {
            // Account
            Post("Users/registerWithDevice", "AppUserRegistrationResult", Register, true);
            Post("V2/Login", "UserLoginV2Result", Login, true);
            Post("users/resetPasswordViaMail", "ResetPasswordViaMailResult", ResetPasswordViaMail, true);
            Post("users/resetPassword", "ResetPasswordResult", ResetPassword, true);
            Post("Users/sendEmailSupport", "SendEmailSupportResult", SendEmailSupport, true);
            Get("util/emailTaken", "EmailTakenResult", r => ByEmail(r.A.FirstOrDefault()) != null, true);
            Get("util/usernameTaken", "UsernameTakenResult", r => ByName(r.A.FirstOrDefault()) != null, true);
            Get("users/getData", "GetUserDataResult", r => Self(r.Me));
            Get("users/getProfile", "GetProfileDataResult", r => Profile(UserOf(r.A.FirstOrDefault()), r.Uid));
            Post("users/updateProfile", "UpdateProfileResult", UpdateProfile);
            Post("users/updateContactInfo", "UpdateUserContactInfoResult", UpdateContactInfo);
            Post("Users/delete", "DeleteUserResult", r => { DeleteUser(r.Uid); return true; });
            Post("Users/setProfilePicture", "SetPictureResult", r => r.Me.UserPic = StorePicture(r.S("pictureBytes")));
            // Devices and alarms
            Post("devices/register", "RegisterDeviceResult", RegisterDevice);
            Post("devices/unregister", "UnregisterDeviceResult", UnregisterDevice);
            Post("users/replaceBand", "ReplaceBandResult", ReplaceBand);
            Post("users/saveAlarmSetting", "SaveAlarmSettingResult", SaveAlarm);
            Get("users/getAlarmSetting", "GetAlarmSettingResult", GetAlarm);
            // Friends
            Post("friends/add", "AddFriendResult", AddFriend);
            Post("friends/accept", "AcceptFriendResult", AcceptFriend);
            Post("friends/decline", "DeclineFriendResult", r => requests.Remove((r.I("pUserId"), r.Uid)));
            Post("friends/unfriend", "RemoveFriendResult", Unfriend);
            Post("users/getFriends", "GetFriendsResult", r => FriendIds(r.Uid).Select(id => Mini(users[id], r.Uid)).OrderBy(m => m.ProfileName).ToList());
            Post("users/filtered", "SearchProfilesResult", SearchProfiles);
            // Teams
            Post("groups/register", "RegisterPopulationResult", RegisterGroup);
            Post("groups/update", "UpdatePopulationResult", UpdateGroup);
            Post("groups/join", "JoinGroupResult", JoinGroup);
            Post("groups/leave", "LeaveGroupResult", r => LeaveGroup(Group(r.I("pGroupId")), r.Uid));
            Post("groups/delete", "DeletePopulationResult", DeleteGroup);
            Post("groups/removeMember", "RemoveMemberResult", RemoveMember);
            Post("groups/inviteMultiple", "InviteUsersResult", Invite);
            Post("groups/confirmMembership", "ConfirmMembershipResult", r => DecideMembership(r, true));
            Post("groups/declineMembership", "DeclineMembershipResult", r => DecideMembership(r, false));
            Post("groups/acceptInvitation", "AcceptInvitationResult", r => AnswerInvitation(r, true));
            Post("groups/declineInvitation", "DeclineInvitationResult", r => AnswerInvitation(r, false));
            Post("groups/toggleReceiveNotifications", "ToggleReceiveNotificationsResult", ToggleNotifications);
            Get("groups/getGroup", "GetPopulationDataResult", r => View(Group(ParseInt(r.A.FirstOrDefault())), r.Uid));
            Post("users/getMyJoined", "GetMyGroupsResult", r => GroupsOf(r.Uid).Select(p => MiniOf(p, r.Uid)).ToList());
            Post("groups/filtered", "SearchGroupsResult", SearchGroups);
            Post("groups/getAllGoalData", "GetPopulationsAllGoalDataResult", GroupGoalData);
            Post("groups/getGoalSettings", "GetPopulationsGoalSettingsResult", r => GroupGoals(Group(r.I("pPopId")).PopulationId.Value));
            Post("statistics/groups/members/avg", "GetPopulationMembersAvgScoredResult", MembersAverage);
            Post("groups/postMessage", "PostBoardMessageResult", PostMessage);
            Post("groups/getMessages", "SearchBoardMessagesResult", GetMessages);
            Post("groups/deleteMessage", "DeleteBoardMessageResult", DeleteMessage);
            Post("groups/setPicture", "SetPopulationPictureResult", SetGroupPicture);
            // Goals
            Post("goals/register", "RegisterGoalResult", RegisterGoal);
            Post("goals/delete", "DeleteGoalResult", r => goals.Remove(EditableGoal(r.Uid, g => g.GoalID == r.L("pGoalId"), false)));
            Post("goals/updateAll", "UpdateGoalValueAllDaysResult", r => SetGoalValues(r, r.I("goalDefaultsId"), false));
            Post("goals/updatePerDay", "UpdateGoalValuePerDayResult", r => SetGoalValues(r, r.I("goalDefaultsId"), true));
            Post("goals/updateTargetWeight", "UpdateWeightGoalValueResult", UpdateTargetWeight);
            Post("goals/forUser", "GetGoalsOverviewForUserResult", r => Overview(UserOf(r.S("pUserId")).UserId.Value));
            // Measurements
            Post("measurements/registerMultiple", "RegisterMultipleMeasurementsResult", RegisterMeasurements);
            Post("measurements/checkAndReturnIfAnyMeasurementsChange", "CheckAndReturnIfAnyMeasurementsChangeResult", ChangedMeasurements);
            Post("measurements/filtered", "GetFilteredMeasurementsResult", FilteredMeasurements);
            Post("measurements/deleteHydration", "DeleteHydrationResult", DeleteHydrations);
            // Notifications and inbox
            Post("notifications/filtered", "GetFilteredNotificationsResult", FilteredNotifications);
            // A delete answers true for a valid session even when nothing matched: what it names is no longer held.
            Post("notifications/delete", "DeleteNotificationResult", r => { notifications.RemoveAll(n => n.NotificationID == r.L("pNotId") && n.TargetUserID == r.Uid); return true; });
            Post("notifications/saveNotificationSetting", "SaveNotificationSettingResult", SaveNotificationSetting);
            Get("notifications/getNotificationSetting", "GetNotificationSettingResult", r => notificationSettings.TryGetValue(r.Uid, out var s) ? s : null);
            Post("inbox/all", "GetInboxNotificationsResult", r => inbox.Where(m => m.TargetUserID == r.Uid).OrderByDescending(m => m.NotificationID).Select(m => { m.TimeText = Ago(m.AddedOn); return m; }).ToList());
        }

        #region Helpers

        static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        static DateTime? ParseDate(string s)
        {
            DateTime d;
            if (string.IsNullOrWhiteSpace(s))
                return null;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out d))
                return d;
            return null;
        }

        static decimal ParseDecimal(string s)
        {
            decimal d;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || decimal.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
                return d;
            throw new Fail(400, "Bad number: " + s);
        }

        static int ParseInt(string s)
        {
            int v;
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                throw new Fail(400, "Bad id: " + s);
            return v;
        }

        static string Ago(string addedOn)
        {
            var d = ParseDate(addedOn);
            if (d == null)
                return "";
            var span = DateTime.UtcNow - d.Value;
            if (span.TotalMinutes < 1)
                return "just now";
            if (span.TotalHours < 1)
                return (int)span.TotalMinutes + " min ago";
            if (span.TotalDays < 1)
                return (int)span.TotalHours + " h ago";
            return (int)span.TotalDays + " d ago";
        }

        static bool Has(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static IEnumerable<T> Page<T>(IEnumerable<T> items, Filters.GenericFilter f)
        {
            if (f == null || f.NoWindowFilter || f.WindowSize <= 0)
                return items;
            // WindowOffset counts pages (AddFriendsActivity, MeasurementsHelper.SyncMeasurementsWithLocalDB).
            return items.Skip(Math.Max(0, f.WindowOffset) * f.WindowSize).Take(f.WindowSize);
        }

        User ByEmail(string email)
        {
            return string.IsNullOrWhiteSpace(email) ? null : users.Values.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        User ByName(string name)
        {
            return string.IsNullOrWhiteSpace(name) ? null : users.Values.FirstOrDefault(u => string.Equals(u.ProfileName, name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        User UserOf(string id)
        {
            User u;
            if (!users.TryGetValue(ParseInt(id), out u))
                throw new Fail(404, "No such user");
            return u;
        }

        Population Group(int id)
        {
            Population p;
            if (!groups.TryGetValue(id, out p))
                throw new Fail(404, "No such team");
            return p;
        }

        string StorePicture(string base64)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(base64 ?? "");
            }
            catch (FormatException)
            {
                throw new Fail(400, "pictureBytes is not base64");
            }
            // The app shows pictures from GlobalBundle.PROFILE_PICTURE_URL + name + ".jpg"; GET <any path>/<name>.jpg here serves them.
            var name = Guid.NewGuid().ToString("N");
            pictures[name] = bytes;
            return name;
        }

        void Inbox(int target, int type, string text, int? posterUser = null, int? posterGroup = null)
        {
            inbox.Add(new NotificationMessage
            {
                NotificationID = ++nextNotification, AddedOn = Now(), Title = GlobalConverter.ConvertMessageType(type), Text = text,
                NotificationTypeID = type, TargetUserID = target, PosterUserID = posterUser, PosterPopulationID = posterGroup, IsRead = false
            });
        }

        void Notify(int target, int type, string text, string callbackParams, int? posterUser, int? posterGroup, string thumbnail)
        {
            notifications.Add(new Notification
            {
                NotificationID = ++nextNotification, AddedOn = Now(), Text = text, NotificationTypeID = type, CallbackParams = callbackParams,
                TargetUserID = target, PosterUserID = posterUser, PosterPopulationID = posterGroup, Thumbnail = thumbnail
            });
        }

        #endregion

        #region Users and sessions

        LoginReturn LoginFor(User u)
        {
            var session = new Session { SessionId = Guid.NewGuid().ToString("N"), UserId = u.UserId.Value, Start = Now() };
            sessions[session.SessionId] = session.UserId;
            var ret = new LoginReturn { User = Self(u), Session = session };
            ret.GoalSettings = UserGoals(session.UserId);
            ret.Notifications = NotificationsOf(session.UserId).ToList();
            return ret;
        }

        User Self(User u)
        {
            var copy = Profile(u, u.UserId.Value);
            copy.Devices = u.Devices.ToList();
            return copy;
        }

        User Profile(User u, int viewer)
        {
            int id = u.UserId.Value;
            var copy = u.Clone();
            copy.Password = null;
            if (id != viewer)
            {
                copy.Email = null;
                copy.Token = null;
                copy.Devices = null;
                copy.AppAccessDeviceToken = null;
            }
            copy.FriendsCount = FriendIds(id).Count();
            copy.PopulationsCount = GroupsOf(id).Count();
            copy.RelationshipToUser = Relation(viewer, id);
            copy.FriendsFriends = FriendIds(id).Select(f => Mini(users[f], viewer)).ToList();
            copy.FriendsGroups = GroupsOf(id).Where(p => p.IsPublic || IsMember(StatusOf(p, viewer))).Select(p => MiniOf(p, viewer)).ToList();
            copy.GoalsOverview = Overview(id);
            return copy;
        }

        MiniUser Mini(User u, int viewer)
        {
            return new MiniUser
            {
                UserId = u.UserId.Value, UserPicThumbnail = u.UserPic, ProfileName = u.ProfileName, About = u.About,
                RelationshipToUser = Relation(viewer, u.UserId.Value), Score = Score(u.UserId.Value, UserGoals(u.UserId.Value), DateTime.Now),
                FullName = ((u.FirstName ?? "") + " " + (u.LastName ?? "")).Trim(), IsPublic = u.IsPublic ?? true,
                Location = new Location { LocationId = u.LocationId ?? 0, City = u.City, State = u.State }
            };
        }

        /// <summary>The other user seen from viewer: 0 none, 1 request sent, 2 friends, 4 request received (FriendDetailsActivity).</summary>
        byte Relation(int viewer, int other)
        {
            if (friends.Contains((viewer, other)))
                return 2;
            if (requests.Contains((viewer, other)))
                return 1;
            if (requests.Contains((other, viewer)))
                return 4;
            return 0;
        }

        object Register(Req r)
        {
            var u = r.O<User>("pUser");
            if (string.IsNullOrWhiteSpace(u.Email) || !u.Email.Contains("@"))
                throw new Fail(400, "Invalid email format");
            if (ByEmail(u.Email) != null)
                throw new Fail(409, "Email already registered");
            if (ByName(u.ProfileName) != null)
                throw new Fail(409, "Username already taken");
            u.Email = u.Email.Trim();
            u.UserId = ++nextUser;
            u.ProfileId = u.UserId;
            u.FitnessProfileId = u.UserId;
            u.IsActive = true;
            u.IsPublic = u.IsPublic ?? true;
            // A client that sends the metric weight only gets the imperial one worked out (screens read both).
            u.WeightImperial = u.WeightImperial ?? (u.WeightMetric == null ? null : Math.Round(u.WeightMetric.Value * 2.20462m, 1));
            u.RegistrationDate = Now();
            // The membership is a paid subscription this replacement only reports: unpaid, expired when registered.
            u.SubscriptionExpiration = u.RegistrationDate;
            u.FriendsFriends = null;
            u.FriendsGroups = null;
            u.GoalsOverview = null;
            u.Devices = (u.Devices ?? new List<Device>()).Where(d => !string.IsNullOrEmpty(d.DeviceCode)).ToList();
            // The app registers in inches and pounds and reads centimetres and kilograms: the service keeps both.
            u.HeightMetric = u.HeightMetric ?? u.HeightImperial * 2.54m;
            u.WeightMetric = u.WeightMetric ?? u.WeightImperial * 0.45359237m;
            foreach (var d in u.Devices)
            {
                d.DeviceId = ++nextDevice;
                d.IsActive = true;
            }
            users[u.UserId.Value] = u;
            Inbox(u.UserId.Value, 1, "Welcome, " + u.ProfileName + "! Track your steps, sleep, hydration and weight, and reach your goals with friends and teams.");
            return LoginFor(u);
        }

        object Login(Req r)
        {
            var login = r.O<Login>("pLoginData");
            if (string.IsNullOrWhiteSpace(login.Email) || !login.Email.Contains("@"))
                throw new Fail(400, "Invalid email format");
            var u = ByEmail(login.Email);
            if (u == null)
                throw new Fail(404, "Specified email not registered");
            string temp;
            bool withTemp = tempPasswords.TryGetValue(u.UserId.Value, out temp) && temp == login.OtherTruth;
            if (!withTemp && u.Password != login.OtherTruth)
                throw new Fail(401, "Invalid password");
            if (!withTemp)
                tempPasswords.Remove(u.UserId.Value);
            if (login.AppAccessDeviceToken != null)
                u.AppAccessDeviceToken = login.AppAccessDeviceToken;
            if (login.AppAccessDeviceType != null)
                u.AppAccessDeviceType = login.AppAccessDeviceType;
            var ret = LoginFor(u);
            ret.IsSucessWithTempPassword = withTemp;
            return ret;
        }

        object ResetPasswordViaMail(Req r)
        {
            var u = ByEmail(r.S("email"));
            if (u == null)
                return false;
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            var temp = new string(Enumerable.Range(0, 8).Select(i => chars[random.Next(chars.Length)]).ToArray());
            tempPasswords[u.UserId.Value] = temp;
            Console.WriteLine("[Backend mail] To " + u.Email + ": your temporary password is " + temp);
            return true;
        }

        object ResetPassword(Req r)
        {
            var u = ByEmail(r.S("email"));
            if (u == null)
                throw new Fail(404, "Specified email not registered");
            string temp;
            var token = r.S("token");
            if (!(tempPasswords.TryGetValue(u.UserId.Value, out temp) && temp == token) && u.Password != token)
                throw new Fail(401, "Invalid token");
            if (string.IsNullOrEmpty(r.S("newPassword")))
                throw new Fail(400, "Empty password");
            u.Password = r.S("newPassword");
            tempPasswords.Remove(u.UserId.Value);
            return LoginFor(u);
        }

        object SendEmailSupport(Req r)
        {
            supportRequests.Add(r.B);
            Console.WriteLine("[Backend mail] Support request (type " + r.S("requestType") + ") from " + r.S("email") + ", device " + r.S("deviceCode")
                + ", bluetooth " + r.S("bluetooth") + ":" + Environment.NewLine + System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(r.S("content") ?? "")));
            return true;
        }

        object UpdateProfile(Req r)
        {
            var p = r.O<User>("pUser");
            var me = r.Me;
            var other = ByName(p.ProfileName);
            if (other != null && other != me)
                throw new Fail(409, "Username already taken");
            other = ByEmail(p.Email);
            if (other != null && other != me)
                throw new Fail(409, "Email already registered");
            if (!string.IsNullOrWhiteSpace(p.Email))
                me.Email = p.Email.Trim();
            if (!string.IsNullOrWhiteSpace(p.ProfileName))
                me.ProfileName = p.ProfileName;
            me.FirstName = p.FirstName;
            me.LastName = p.LastName;
            me.MiddleName = p.MiddleName;
            me.About = p.About;
            me.Gender = p.Gender;
            me.IsPublic = p.IsPublic ?? me.IsPublic;
            me.HeightMetric = p.HeightMetric;
            me.HeightImperial = p.HeightImperial;
            me.WeightMetric = p.WeightMetric;
            me.WeightImperial = p.WeightImperial;
            me.DateOfBirth = p.DateOfBirth;
            me.City = p.City;
            me.State = p.State;
            me.LocationId = p.LocationId;
            if (!string.IsNullOrEmpty(p.UserPic))
                me.UserPic = p.UserPic;
            return 1;
        }

        object UpdateContactInfo(Req r)
        {
            var c = r.O<ContactInfo>("pCinf");
            r.Me.City = c.City;
            r.Me.State = c.State;
            r.Me.LocationId = c.LocationId;
            return 1;
        }

        void DeleteUser(int uid)
        {
            foreach (var p in groups.Values.Where(p => members.ContainsKey((p.PopulationId.Value, uid))).ToList())
                LeaveGroup(p, uid);
            friends.RemoveWhere(f => f.Item1 == uid || f.Item2 == uid);
            requests.RemoveWhere(f => f.From == uid || f.To == uid);
            notifications.RemoveAll(n => n.TargetUserID == uid || n.PosterUserID == uid);
            inbox.RemoveAll(n => n.TargetUserID == uid);
            measures.RemoveAll(m => m.M.UserId == uid);
            goals.RemoveAll(g => g.UserId == uid);
            foreach (var sid in sessions.Where(s => s.Value == uid).Select(s => s.Key).ToList())
                sessions.Remove(sid);
            foreach (var key in alarms.Keys.Where(k => k.Item1 == uid).ToList())
                alarms.Remove(key);
            lastAlarms.Remove(uid);
            notificationSettings.Remove(uid);
            tempPasswords.Remove(uid);
            users.Remove(uid);
        }

        #endregion

        #region Devices and alarms

        object RegisterDevice(Req r)
        {
            var d = r.O<Device>("pDevice");
            if (string.IsNullOrWhiteSpace(d.DeviceCode))
                return false;
            var old = r.Me.Devices.FirstOrDefault(x => x.DeviceCode == d.DeviceCode);
            if (old != null)
            {
                old.DeviceTypeId = d.DeviceTypeId;
                old.IsActive = true;
                return true;
            }
            d.DeviceId = ++nextDevice;
            d.IsActive = true;
            r.Me.Devices.Add(d);
            Inbox(r.Uid, 5, "Device " + d.DeviceCode + " was added to your account.");
            return true;
        }

        object UnregisterDevice(Req r)
        {
            var code = r.S("pDeviceCode");
            if (r.Me.Devices.RemoveAll(d => d.DeviceCode == code) == 0)
                return false;
            Inbox(r.Uid, 5, "Device " + code + " was removed from your account.");
            return true;
        }

        object ReplaceBand(Req r)
        {
            var code = r.S("deviceCode");
            if (string.IsNullOrWhiteSpace(code))
                throw new Fail(400, "Empty device code");
            // Every device but a scale (DeviceTypeId 2) is taken for the band.
            var band = r.Me.Devices.FirstOrDefault(d => d.DeviceTypeId != 2);
            if (band == null)
            {
                band = new Device { DeviceId = ++nextDevice, DeviceTypeId = 1, IsActive = true };
                r.Me.Devices.Add(band);
            }
            band.DeviceCode = code;
            Inbox(r.Uid, 5, "Your band was replaced by " + code + ".");
            return true;
        }

        object SaveAlarm(Req r)
        {
            var a = r.O<Alarm>("alarmSetting");
            a.UserId = r.Uid;
            alarms[(r.Uid, a.DeviceId?.ToString() ?? "")] = a;
            lastAlarms[r.Uid] = a;
            return true;
        }

        object GetAlarm(Req r)
        {
            // The app asks by device id or device code; the one band's last saved alarm answers otherwise.
            var key = r.A.FirstOrDefault() ?? "";
            Alarm a;
            if (alarms.TryGetValue((r.Uid, key), out a))
                return a;
            var device = r.Me.Devices.FirstOrDefault(d => d.DeviceCode == key);
            if (device != null && alarms.TryGetValue((r.Uid, device.DeviceId?.ToString() ?? ""), out a))
                return a;
            if (lastAlarms.TryGetValue(r.Uid, out a))
                return a;
            // Nothing saved yet: every alarm and reminder off.
            a = new Alarm { UserId = r.Uid };
            foreach (var p in typeof(Alarm).GetProperties().Where(p => p.GetValue(a) == null && p.Name != "DeviceId"))
                p.SetValue(a, Convert.ChangeType(0, Nullable.GetUnderlyingType(p.PropertyType)));
            return a;
        }

        #endregion

        #region Friends

        IEnumerable<int> FriendIds(int uid)
        {
            return friends.Where(f => f.Item1 == uid && users.ContainsKey(f.Item2)).Select(f => f.Item2);
        }

        void MakeFriends(int a, int b)
        {
            requests.Remove((a, b));
            requests.Remove((b, a));
            friends.Add((a, b));
            friends.Add((b, a));
            // A request answered elsewhere (the requester's details screen) leaves no card to act on.
            notifications.RemoveAll(n => n.NotificationTypeID == 11 && (n.TargetUserID == a && n.PosterUserID == b || n.TargetUserID == b && n.PosterUserID == a));
            Inbox(a, 12, "You and " + users[b].ProfileName + " are now friends.", b);
            Inbox(b, 12, "You and " + users[a].ProfileName + " are now friends.", a);
            // The requester (b) gets a card to dismiss: a accepted.
            Notify(b, 12, users[a].ProfileName + " accepted your friend request.", "u:" + a, a, null, users[a].UserPic);
        }

        object AddFriend(Req r)
        {
            var target = UserOf(r.S("pUserId"));
            int tid = target.UserId.Value;
            if (tid == r.Uid || friends.Contains((r.Uid, tid)) || requests.Contains((r.Uid, tid)))
                return false;
            if (requests.Contains((tid, r.Uid)))
            {
                MakeFriends(r.Uid, tid);
                return true;
            }
            requests.Add((r.Uid, tid));
            // CallbackParams "u:<requester id>" is read with Split(':')[1] (NotificationsAdapter, FriendDetailsActivity).
            Notify(tid, 11, r.Me.ProfileName + " sent you a friend request.", "u:" + r.Uid, r.Uid, null, r.Me.UserPic);
            Inbox(tid, 11, r.Me.ProfileName + " sent you a friend request.", r.Uid);
            Inbox(r.Uid, 10, "You sent a friend request to " + target.ProfileName + ".", tid);
            return true;
        }

        object AcceptFriend(Req r)
        {
            int from = r.I("pUserId");
            if (!requests.Contains((from, r.Uid)))
                return friends.Contains((r.Uid, from));
            MakeFriends(r.Uid, from);
            return true;
        }

        object Unfriend(Req r)
        {
            int other = r.I("pUserId");
            requests.Remove((r.Uid, other));
            requests.Remove((other, r.Uid));
            friends.Remove((other, r.Uid));
            return friends.Remove((r.Uid, other));
        }

        object SearchProfiles(Req r)
        {
            var f = r.O<Filters.ProfileFilter>("pPfilter");
            var q = (f.TheString ?? "").Trim();
            var found = users.Values.Where(u => u.UserId != r.Uid && u.UserId != f.ExcludedUserID
                && (q == "" || Has(u.ProfileName, q) || Has(u.FirstName, q) || Has(u.LastName, q) || Has(u.Email, q)))
                .OrderBy(u => u.ProfileName).ThenBy(u => u.UserId);
            return Page(found, f).Select(u => Mini(u, r.Uid)).ToList();
        }

        #endregion

        #region Teams

        static bool IsMember(byte? status)
        {
            return status == Confirmed || status == Admin || status == Creator;
        }

        byte? StatusOf(Population p, int uid)
        {
            Member m;
            return members.TryGetValue((p.PopulationId.Value, uid), out m) ? m.Status : (byte?)null;
        }

        bool IsAdmin(Population p, int uid)
        {
            return p.AdminId == uid || StatusOf(p, uid) == Admin || StatusOf(p, uid) == Creator;
        }

        IEnumerable<int> MemberIds(Population p, params byte[] statuses)
        {
            return members.Where(m => m.Key.Group == p.PopulationId.Value && statuses.Contains(m.Value.Status) && users.ContainsKey(m.Key.User))
                .OrderBy(m => m.Value.Since).Select(m => m.Key.User);
        }

        IEnumerable<Population> GroupsOf(int uid)
        {
            return groups.Values.Where(p => IsMember(StatusOf(p, uid))).OrderBy(p => p.Name);
        }

        void SetStatus(Population p, int uid, byte status)
        {
            Member m;
            if (!members.TryGetValue((p.PopulationId.Value, uid), out m))
                members[(p.PopulationId.Value, uid)] = m = new Member();
            m.Status = status;
            m.Since = ++nextSeq;
        }

        Population View(Population p, int viewer)
        {
            Member m;
            members.TryGetValue((p.PopulationId.Value, viewer), out m);
            p.MemberCount = MemberIds(p, Confirmed, Admin, Creator).Count();
            p.Admin = users.ContainsKey(p.AdminId ?? 0) ? Mini(users[p.AdminId.Value], viewer) : null;
            p.UsersStatus = m?.Status ?? 0; // 0: no relation (AddTeamActivity reads UsersStatus.Value)
            p.UsersReceiveMsgNotfFlag = m?.Notify;
            p.IsOpen = p.IsPublic && !p.ApproveMembers;
            return p;
        }

        MiniGroup MiniOf(Population p, int viewer)
        {
            View(p, viewer);
            return new MiniGroup
            {
                GroupId = p.PopulationId.Value, Name = p.Name, MembersCount = p.MemberCount, GroupPicThumbnail = p.PopulationPic,
                GoalTypes = GroupGoals(p.PopulationId.Value).Select(g => g.GoalTypeID).Distinct().ToList(), UsersStatus = p.UsersStatus,
                Leader = p.Admin, IsPublic = p.IsPublic, MsgBoardLocked = p.MsgBoardLocked, ApproveNewUsers = p.ApproveMembers,
                Description = p.Description, UsersInvited = MemberIds(p, Invited).Count()
            };
        }

        bool NameTaken(string name, int? exceptId)
        {
            return groups.Values.Any(p => p.PopulationId != exceptId && string.Equals(p.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        object RegisterGroup(Req r)
        {
            var p = r.O<Population>("pGroup");
            if (string.IsNullOrWhiteSpace(p.Name))
                throw new Fail(400, "Empty team name");
            if (NameTaken(p.Name, null))
                throw new Fail(409, "Team name already taken");
            // The app reads the id and the statuses -1, 403 and 409 from the same number.
            do
                nextGroup++;
            while (nextGroup == 403 || nextGroup == 409);
            p.Name = p.Name.Trim();
            p.PopulationId = nextGroup;
            p.AdminId = r.Uid;
            p.DateCreated = Now();
            groups[nextGroup] = p;
            SetStatus(p, r.Uid, Creator);
            Inbox(r.Uid, 13, "You created the team " + p.Name + ".", r.Uid, nextGroup);
            return nextGroup;
        }

        object UpdateGroup(Req r)
        {
            var n = r.O<Population>("pGroup");
            var p = Group(n.PopulationId ?? 0);
            if (!IsAdmin(p, r.Uid))
                throw new Fail(400, "Only the team admin may change the team");
            if (string.IsNullOrWhiteSpace(n.Name))
                throw new Fail(400, "Empty team name");
            if (NameTaken(n.Name, p.PopulationId))
                throw new Fail(409, "Team name already taken");
            p.Name = n.Name.Trim();
            p.Description = n.Description;
            p.IsPublic = n.IsPublic;
            p.IsFollowOnly = n.IsFollowOnly;
            p.MsgBoardLocked = n.MsgBoardLocked;
            p.ApproveMembers = n.ApproveMembers;
            p.PhoneNo1 = n.PhoneNo1;
            p.PhoneNo2 = n.PhoneNo2;
            p.PhoneNo3 = n.PhoneNo3;
            p.Email = n.Email;
            p.Address = n.Address;
            p.City = n.City;
            p.State = n.State;
            p.LocationId = n.LocationId;
            if (!string.IsNullOrEmpty(n.PopulationPic))
                p.PopulationPic = n.PopulationPic;
            return p.PopulationId.Value;
        }

        void BecameMember(Population p, int uid)
        {
            SetStatus(p, uid, Confirmed);
            Inbox(uid, 9, "You are now a member of " + p.Name + ".", p.AdminId, p.PopulationId);
            if (p.AdminId != null && p.AdminId != uid)
                Inbox(p.AdminId.Value, 26, users[uid].ProfileName + " joined " + p.Name + ".", uid, p.PopulationId);
        }

        object JoinGroup(Req r)
        {
            var p = Group(r.I("pGroupId"));
            var status = StatusOf(p, r.Uid);
            if (IsMember(status) || status == Requested)
                return true;
            if (status == Invited || (p.IsPublic && !p.ApproveMembers))
            {
                BecameMember(p, r.Uid);
                return true;
            }
            SetStatus(p, r.Uid, Requested);
            // CallbackParams "u:<user>;g:<team>" is read by NotificationsAdapter.ConfirmMembership.
            var cb = "u:" + r.Uid + ";g:" + p.PopulationId;
            foreach (var admin in MemberIds(p, Admin, Creator))
            {
                Notify(admin, 17, r.Me.ProfileName + " asks to join " + p.Name + ".", cb, r.Uid, p.PopulationId, r.Me.UserPic);
                Inbox(admin, 17, r.Me.ProfileName + " asks to join " + p.Name + ".", r.Uid, p.PopulationId);
            }
            Inbox(r.Uid, 16, "You asked to join " + p.Name + ".", r.Uid, p.PopulationId);
            return true;
        }

        bool LeaveGroup(Population p, int uid)
        {
            if (!members.Remove((p.PopulationId.Value, uid)))
                return false;
            if (p.AdminId == uid)
            {
                // The longest-standing member takes the team over; with nobody left it is deleted.
                var next = MemberIds(p, Admin, Confirmed).FirstOrDefault();
                if (next == 0)
                {
                    RemoveGroup(p, uid);
                    return true;
                }
                p.AdminId = next;
                members[(p.PopulationId.Value, next)].Status = Admin;
                Inbox(next, 32, "You are now the owner of " + p.Name + ".", uid, p.PopulationId);
            }
            return true;
        }

        void RemoveGroup(Population p, int byUser)
        {
            int gid = p.PopulationId.Value;
            foreach (var uid in MemberIds(p, Confirmed, Admin, Creator).Where(u => u != byUser).ToList())
                Inbox(uid, 14, "The team " + p.Name + " was deleted.", byUser, gid);
            foreach (var key in members.Keys.Where(k => k.Group == gid).ToList())
                members.Remove(key);
            goals.RemoveAll(g => g.GroupId == gid);
            board.RemoveAll(m => m.PopulationId == gid);
            notifications.RemoveAll(n => n.PosterPopulationID == gid);
            groups.Remove(gid);
        }

        object DeleteGroup(Req r)
        {
            var p = Group(r.I("pGroupId"));
            if (!IsAdmin(p, r.Uid))
                return false;
            RemoveGroup(p, r.Uid);
            return true;
        }

        object RemoveMember(Req r)
        {
            var p = Group(r.I("pGroupId"));
            int uid = r.I("pUserId");
            if (!IsAdmin(p, r.Uid) || uid == p.AdminId)
                return false;
            return members.Remove((p.PopulationId.Value, uid));
        }

        object Invite(Req r)
        {
            var p = Group(r.I("pGroupId"));
            var ids = r.O<List<string>>("pUserIds");
            if (!IsMember(StatusOf(p, r.Uid)))
                throw new Fail(400, "Only members may invite");
            var results = new List<string>();
            // CallbackParams "u:<inviter>;g:<team>": NotificationsAdapter reads the part after ';', TeamDetailsFragment the last ':' value.
            var cb = "u:" + r.Uid + ";g:" + p.PopulationId;
            foreach (var id in ids)
            {
                int uid;
                if (!int.TryParse(id, out uid) || !users.ContainsKey(uid) || IsMember(StatusOf(p, uid)))
                {
                    results.Add("False");
                    continue;
                }
                SetStatus(p, uid, Invited);
                Notify(uid, 15, r.Me.ProfileName + " invited you to join " + p.Name + ".", cb, r.Uid, p.PopulationId, p.PopulationPic);
                Inbox(uid, 15, r.Me.ProfileName + " invited you to join " + p.Name + ".", r.Uid, p.PopulationId);
                Inbox(r.Uid, 28, "You invited " + users[uid].ProfileName + " to join " + p.Name + ".", r.Uid, p.PopulationId);
                results.Add("True");
            }
            return results;
        }

        object DecideMembership(Req r, bool confirm)
        {
            var p = Group(r.I("pGroupId"));
            int uid = r.I("pUserId");
            if (!IsAdmin(p, r.Uid) || StatusOf(p, uid) != Requested)
                return false;
            if (confirm)
                BecameMember(p, uid);
            else
                members.Remove((p.PopulationId.Value, uid));
            return true;
        }

        object AnswerInvitation(Req r, bool accept)
        {
            var p = Group(r.I("pGroupId"));
            if (StatusOf(p, r.Uid) != Invited)
                return IsMember(StatusOf(p, r.Uid)) && accept;
            if (accept)
                BecameMember(p, r.Uid);
            else
                members.Remove((p.PopulationId.Value, r.Uid));
            return true;
        }

        object ToggleNotifications(Req r)
        {
            Member m;
            if (!members.TryGetValue((r.I("pGid"), r.Uid), out m))
                return false;
            m.Notify = !m.Notify;
            return true;
        }

        object SearchGroups(Req r)
        {
            var f = r.O<Filters.GroupFilter>("pGroupFilter");
            var q = (f.TheString ?? "").Trim();
            // IsPublic: 1 public teams only, 0 private only, anything else (the app sends 2) both.
            var found = groups.Values.Where(p => (q == "" || Has(p.Name, q) || Has(p.Description, q))
                && (f.IsPublic == 1 ? p.IsPublic : f.IsPublic == 0 ? !p.IsPublic : true)
                && (f.GoalTypes == null || f.GoalTypes.Count == 0 || GroupGoals(p.PopulationId.Value).Any(g => f.GoalTypes.Contains(g.GoalTypeID))))
                .OrderBy(p => p.Name);
            return Page(found, f).Select(p => MiniOf(p, r.Uid)).ToList();
        }

        object SetGroupPicture(Req r)
        {
            var p = Group(r.I("pGroupId"));
            if (!IsAdmin(p, r.Uid))
                throw new Fail(400, "Only the team admin may change the picture");
            return p.PopulationPic = StorePicture(r.S("pictureBytes"));
        }

        object MembersAverage(Req r)
        {
            var p = Group(r.I("pGroupId"));
            var teamGoals = GroupGoals(p.PopulationId.Value);
            var today = DateTime.Now.Date;
            return MemberIds(p, Creator, Admin, Confirmed).Select(uid =>
            {
                var scored = teamGoals.Count > 0 ? teamGoals : UserGoals(uid);
                return new UserGoalMiniStat
                {
                    User = Mini(users[uid], r.Uid),
                    AverageScoreDay = Score(uid, scored, today),
                    AverageScoreWeek = Math.Round(Enumerable.Range(0, 7).Average(i => Score(uid, scored, today.AddDays(-i))), 4)
                };
            }).ToList();
        }

        object PostMessage(Req r)
        {
            var msg = r.O<BoardMsg>("pMsg");
            var p = Group(msg.PopulationId);
            if (!IsMember(StatusOf(p, r.Uid)))
                throw new Fail(400, "Only members may post");
            if (p.MsgBoardLocked && !IsAdmin(p, r.Uid))
                throw new Fail(400, "The message board is locked");
            if (string.IsNullOrWhiteSpace(msg.Message))
                throw new Fail(400, "Empty message");
            var post = new BoardPost
            {
                BoardMsgId = ++nextPost, PopulationId = msg.PopulationId, UserId = r.Uid, Message = msg.Message, PostedOn = Now(),
                ProfileName = r.Me.ProfileName, UserPicThumbnail = r.Me.UserPic
            };
            board.Add(post);
            foreach (var uid in MemberIds(p, Confirmed, Admin, Creator).Where(u => u != r.Uid && members[(msg.PopulationId, u)].Notify))
                Inbox(uid, 27, r.Me.ProfileName + " posted in " + p.Name + ": " + msg.Message, r.Uid, msg.PopulationId);
            return post;
        }

        object GetMessages(Req r)
        {
            var f = r.O<Filters.BoardMsgFilter>("pMsgFilter");
            var p = Group(f.GroupId);
            if (!p.IsPublic && StatusOf(p, r.Uid) == null)
                return new List<BoardPost>();
            foreach (var post in board.Where(m => m.PopulationId == f.GroupId && users.ContainsKey(m.UserId)))
            {
                post.ProfileName = users[post.UserId].ProfileName;
                post.UserPicThumbnail = users[post.UserId].UserPic;
            }
            return Page(board.Where(m => m.PopulationId == f.GroupId).OrderByDescending(m => m.BoardMsgId), f).ToList();
        }

        object DeleteMessage(Req r)
        {
            long id = r.L("pMsgId");
            var post = board.FirstOrDefault(m => m.BoardMsgId == id);
            if (post == null || (post.UserId != r.Uid && !IsAdmin(Group(post.PopulationId), r.Uid)))
                return false;
            return board.Remove(post);
        }

        #endregion

        #region Goals

        List<GoalSettings> UserGoals(int uid)
        {
            return goals.Where(g => g.UserId == uid).Select(g => g.G).ToList();
        }

        List<GoalSettings> GroupGoals(int gid)
        {
            return goals.Where(g => g.GroupId == gid).Select(g => g.G).ToList();
        }

        /// <summary>ValMetric holds seven values, Monday first (MeasurementsHelper.SaveGoals).</summary>
        static decimal DayValue(List<decimal> values, DateTime day)
        {
            if (values == null || values.Count == 0)
                return 0;
            int i = ((int)day.DayOfWeek + 6) % 7;
            return values.Count == 7 ? values[i] : values[0];
        }

        /// <summary>The share (0..1) of a goal's target that the day's measurements reach.</summary>
        decimal Progress(int uid, GoalSettings g, DateTime day)
        {
            short[] types;
            var target = DayValue(g.ValMetric, day);
            if (!GoalMeasures.TryGetValue(g.GoalTypeID, out types) || target <= 0)
                return 0;
            var sum = measures.Where(m => m.M.UserId == uid && m.End.Date == day.Date && types.Contains(m.M.MeasurementTypeId ?? 0)).Sum(m => m.M.ValueMetric ?? 0);
            return Math.Min(1, sum / target);
        }

        /// <summary>A user's score for a day: the average progress over the goals that can be measured (0..1).</summary>
        decimal Score(int uid, List<GoalSettings> scored, DateTime day)
        {
            var list = scored.Where(g => GoalMeasures.ContainsKey(g.GoalTypeID) && DayValue(g.ValMetric, day) > 0).ToList();
            return list.Count == 0 ? 0 : Math.Round(list.Average(g => Progress(uid, g, day)), 4);
        }

        GoalOverview Overview(int uid)
        {
            var today = DateTime.Now.Date;
            var list = UserGoals(uid);
            Func<int, bool, decimal?> value = (type, metric) =>
            {
                var g = list.FirstOrDefault(x => x.GoalTypeID == type);
                return g == null ? (decimal?)null : DayValue(metric ? g.ValMetric : g.ValImperial, today);
            };
            return new GoalOverview
            {
                UserId = uid, Score = Score(uid, list, today),
                CalorieBurnMetric = value(1, true), CalorieBurnImperial = value(1, false), HydrationMetric = value(2, true), HydrationImperial = value(2, false),
                SleepMetric = value(3, true), SleepImperial = value(3, false), TotalStepsMetric = value(4, true), TotalStepsImperial = value(4, false),
                TargetWeightMetric = value(5, true), TargetWeightImperial = value(5, false), ActivityMetric = value(6, true), ActivityImperial = value(6, false)
            };
        }

        object RegisterGoal(Req r)
        {
            var goal = r.O<Goal>("pGoal");
            int? gid = goal.PopulationId > 0 ? goal.PopulationId : null;
            if (gid != null && !IsAdmin(Group(gid.Value), r.Uid))
                throw new Fail(400, "Only the team admin may set team goals");
            int? uid = gid == null ? r.Uid : (int?)null;
            // One goal per type and owner: a new one replaces the old.
            goals.RemoveAll(g => g.UserId == uid && g.GroupId == gid && g.G.GoalTypeID == goal.GoalTypeId);
            var id = ++nextGoal;
            var metric = goal.ValueMetric;
            var imperial = goal.ValueImperial ?? goal.ValueMetric;
            var settings = new GoalSettings
            {
                GoalID = id, GoalsDefaultID = id, FitnessProfileID = gid == null ? r.Me.FitnessProfileId : null, PopulationID = gid,
                GoalTypeID = (byte)goal.GoalTypeId, IsDaySpecific = goal.IsDaySpecific, GoalTrackingStart = goal.GoalTrackingStart ?? Now(),
                ValMetric = metric == null ? new List<decimal>() : Enumerable.Repeat(metric.Value, 7).ToList(),
                ValImperial = imperial == null ? new List<decimal>() : Enumerable.Repeat(imperial.Value, 7).ToList(),
                StartWeightMetric = goal.GoalTypeId == 5 ? r.Me.WeightMetric : null, StartWeightImperial = goal.GoalTypeId == 5 ? r.Me.WeightImperial : null
            };
            goals.Add(new GoalRec { UserId = uid, GroupId = gid, G = settings });
            if (gid == null)
                Inbox(r.Uid, 7, "You started tracking a new goal.");
            else
                foreach (var member in MemberIds(Group(gid.Value), Confirmed, Admin, Creator))
                    Inbox(member, 8, "The team " + groups[gid.Value].Name + " started tracking a new goal.", r.Uid, gid);
            return settings;
        }

        /// <summary>The caller's own goal, or a goal of a team the caller administers.</summary>
        GoalRec EditableGoal(int uid, Func<GoalSettings, bool> match, bool required = true)
        {
            var rec = goals.FirstOrDefault(g => match(g.G) && (g.UserId == uid || (g.GroupId != null && groups.ContainsKey(g.GroupId.Value) && IsAdmin(groups[g.GroupId.Value], uid))));
            if (rec == null && required)
                throw new Fail(404, "No such goal");
            return rec;
        }

        static List<decimal> Values(JToken t, List<decimal> fallback)
        {
            if (t == null || t.Type == JTokenType.Null)
                return fallback;
            var list = t.Type == JTokenType.Array ? t.Select(v => ParseDecimal(v.ToString())).ToList() : Enumerable.Repeat(ParseDecimal(t.ToString()), 7).ToList();
            // The app sends "0" or null for an imperial value it does not know.
            return list.All(v => v == 0) && fallback != null ? fallback : list;
        }

        object SetGoalValues(Req r, int defaultsId, bool perDay)
        {
            var rec = EditableGoal(r.Uid, g => g.GoalsDefaultID == defaultsId);
            rec.G.ValMetric = Values(r.B["valueMetric"], null) ?? new List<decimal>();
            rec.G.ValImperial = Values(r.B["valueImperial"], rec.G.ValMetric);
            rec.G.IsDaySpecific = perDay;
            if (!string.IsNullOrEmpty(r.S("goalTrackingStart")))
                rec.G.GoalTrackingStart = r.S("goalTrackingStart");
            return true;
        }

        object UpdateTargetWeight(Req r)
        {
            long id = r.L("goalId");
            var rec = EditableGoal(r.Uid, g => g.GoalID == id);
            rec.G.ValMetric = Values(r.B["valueMetric"], null) ?? new List<decimal>();
            rec.G.ValImperial = Values(r.B["valueImperial"], rec.G.ValMetric);
            if (!string.IsNullOrEmpty(r.S("goalTrackingStart")))
                rec.G.GoalTrackingStart = r.S("goalTrackingStart");
            return true;
        }

        object GroupGoalData(Req r)
        {
            var p = Group(r.I("pPopId"));
            var day = (ParseDate(r.S("fetchDate")) ?? DateTime.Now).Date;
            var ids = MemberIds(p, Confirmed, Admin, Creator).ToList();
            return GroupGoals(p.PopulationId.Value).Select(g => new GoalDisplay
            {
                GoalID = g.GoalID, GoalsDefaultID = g.GoalsDefaultID, PopulationID = g.PopulationID, GoalTypeID = g.GoalTypeID,
                IsDaySpecific = g.IsDaySpecific, GoalTrackingStart = g.GoalTrackingStart, ValueMetric = DayValue(g.ValMetric, day),
                ValueImperial = DayValue(g.ValImperial, day), FetchDate = day.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                Score = ids.Count == 0 ? 0 : Math.Round(ids.Average(uid => Progress(uid, g, day)), 4),
                StartWeightMetric = g.StartWeightMetric, StartWeightImperial = g.StartWeightImperial
            }).ToList();
        }

        #endregion

        #region Measurements

        object RegisterMeasurements(Req r)
        {
            foreach (var m in r.O<List<Measurement>>("pMeasurements"))
            {
                m.UserId = r.Uid;
                var start = ParseDate(m.MeasurementStart) ?? ParseDate(m.MeasurementEnd) ?? DateTime.Now;
                var end = ParseDate(m.MeasurementEnd) ?? start;
                if (ParseDate(m.SynchronizationTime) == null)
                    m.SynchronizationTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                // The same measurement sent again (same type, subtype and times) replaces the stored one.
                var old = measures.FirstOrDefault(x => x.M.UserId == r.Uid && x.M.MeasurementTypeId == m.MeasurementTypeId
                    && x.M.MeasurementSubtypeId == m.MeasurementSubtypeId && x.Start == start && x.End == end);
                if (old != null)
                    measures.Remove(old);
                m.MeasurementId = old?.M.MeasurementId ?? ++nextMeasurement;
                measures.Add(new MRec { M = m, Start = start, End = end, Sync = ParseDate(m.SynchronizationTime).Value });
            }
            return true;
        }

        object ChangedMeasurements(Req r)
        {
            // For each day, what ended that day and was synchronized after the device's last sync.
            var result = new List<Measurement>();
            foreach (var s in r.O<List<SyncDate>>("listLastSynDates"))
            {
                var day = ParseDate(s.Date);
                if (day == null)
                    continue;
                var last = ParseDate(s.LastSynDate) ?? DateTime.MinValue;
                result.AddRange(measures.Where(m => m.M.UserId == r.Uid && m.End.Date == day.Value.Date && m.Sync > last)
                    .OrderBy(m => m.Start).Select(m => m.M));
            }
            return result;
        }

        object FilteredMeasurements(Req r)
        {
            var f = r.O<Filters.MeasurementsFilter>("pMeasureFilter");
            var ids = (f.Users == null || f.Users.Count == 0 ? new List<int> { r.Uid } : f.Users).Where(id => id == r.Uid || friends.Contains((r.Uid, id))).ToList();
            var from = ParseDate(f.StartDate);
            var to = ParseDate(f.EndDate);
            short[] goalTypes = null;
            if (f.GoalType != null)
                GoalMeasures.TryGetValue(f.GoalType.Value, out goalTypes);
            var found = measures.Where(m => ids.Contains(m.M.UserId) && (from == null || m.End >= from) && (to == null || m.Start <= to)
                && (f.MeasurementType == null || m.M.MeasurementTypeId == f.MeasurementType)
                && (f.MeasurementSubtype == null || m.M.MeasurementSubtypeId == f.MeasurementSubtype)
                && (f.GoalType == null || (goalTypes != null && goalTypes.Contains(m.M.MeasurementTypeId ?? 0))))
                .OrderBy(m => m.Start).ThenBy(m => m.M.MeasurementId).Select(m => m.M);
            return Page(found, f).ToList();
        }

        object DeleteHydrations(Req r)
        {
            // Entries not uploaded yet match nothing here; the delete answers true all the same.
            foreach (var h in r.O<List<Measurement>>("listHydrations"))
            {
                var start = ParseDate(h.MeasurementStart);
                var end = ParseDate(h.MeasurementEnd) ?? start;
                measures.RemoveAll(m => m.M.UserId == r.Uid && m.Start == start && m.End == end
                    && (h.MeasurementTypeId == null || m.M.MeasurementTypeId == h.MeasurementTypeId)
                    && (h.ValueMetric == null || m.M.ValueMetric == h.ValueMetric));
            }
            return true;
        }

        #endregion

        #region Notifications

        IEnumerable<Notification> NotificationsOf(int uid)
        {
            return notifications.Where(n => n.TargetUserID == uid).OrderByDescending(n => n.NotificationID).Select(n =>
            {
                n.TimeText = Ago(n.AddedOn);
                return n;
            });
        }

        object FilteredNotifications(Req r)
        {
            var f = r.O<Filters.NotificationsFilter>("pFilter");
            var since = ParseDate(f.LastSyncTime);
            return Page(NotificationsOf(r.Uid).Where(n => since == null || ParseDate(n.AddedOn) >= since), f).ToList();
        }

        object SaveNotificationSetting(Req r)
        {
            var s = r.O<NotificationSetting>("notificationSetting");
            NotificationSetting old;
            bool known = notificationSettings.TryGetValue(r.Uid, out old);
            s.NotificationSettingID = r.Uid;
            s.FitnessProfileID = r.Me.FitnessProfileId ?? r.Uid;
            s.CreatedDate = known ? old.CreatedDate : DateTime.UtcNow;
            s.ModifiedDate = DateTime.UtcNow;
            notificationSettings[r.Uid] = s;
            return true;
        }

        #endregion
    }
}
