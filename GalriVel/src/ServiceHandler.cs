/*
 * Client for a remote JSON service that handles users, devices, friends, groups, goals,
 * measurements, notifications and alarms. Each public method builds its request body by string
 * concatenation, serializing model objects with Json.NET where needed, and sends it with its own
 * HttpClient. It then blocks on .Result, and most methods unwrap the reply by reading the one
 * property named after the operation with a "Result" suffix. Most methods hand a failed response
 * to HandleErrorCenter, which raises ErrorHandeler only for a 403. Each method then reports the
 * failure in its own way: null, false, -1, a sentinel, or a new Exception whose message is meant
 * for display. State kept across calls is the endpoint string, the ErrorHandeler subscribers, the
 * lazily created Instance and three public static flags, of which only isLoggingIn is written
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalriVel
{
    /// <summary>
    /// The class is not sealed and has a public constructor, so callers can create handlers besides
    /// Instance. Each handler keeps its own ErrorHandeler subscribers, so a 403 seen by one handler
    /// notifies only that handler's subscribers.
    /// </summary>
    public class ServiceHandler
    {
        /// <summary>
        /// Base URI for every request, read from the DALVETIA_ENDPOINT environment variable when an
        /// instance is constructed, with a built-in default otherwise. POST paths such as
        /// "Users/delete" are resolved against it as relative URIs. Under standard URI resolution,
        /// a base without a trailing slash would lose its last segment, so the value must end in
        /// '/'. GET methods concatenate their paths straight onto this string and rely on the same
        /// trailing slash.
        /// </summary>
        string endpoint = Environment.GetEnvironmentVariable("DALVETIA_ENDPOINT") ?? "https://api.wellness.example/Backend.svc/secure/";
        /// <summary>
        /// Backing field for Instance; stays null until Instance is first read.
        /// </summary>
        static ServiceHandler instance;
        /// <summary>
        /// Set to true by Login before its request starts and back to false on each of its exits,
        /// including the catch. Other code can read it to tell whether a login call is still in
        /// flight.
        /// </summary>
        public static bool isLoggingIn = false;
        public static bool isSyncingTwoWeedData = false;
        public static bool isSyncingDayData = false;

        public ServiceHandler()
        { }

        /// <summary>
        /// Creates the handler on the first read and hands back that same object on every later
        /// read, so code that uses Instance shares one endpoint and one subscriber list.
        /// </summary>
        public static ServiceHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServiceHandler();
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts as a no-op delegate rather than null. Subscribers added through ErrorHandeler are
        /// combined after it. Outside code never holds a reference to this lambda, so it stays
        /// first in the invocation list and does nothing when the event fires.
        /// </summary>
        EventHandler errorHandeler = (param0, param1) =>
        {
        };

        /// <summary>
        /// Custom add and remove accessors that update errorHandeler without a lock. Each one
        /// builds a new delegate from the value it last read and stores it only if the field still
        /// holds that value; otherwise it retries.
        /// </summary>
        public event EventHandler ErrorHandeler
        {
            add
            {
                EventHandler handler = errorHandeler;
                EventHandler assumed;
                do
                {
                    assumed = handler;
                    // Delegate.Combine returns a new delegate whose invocation list is the old
                    // list followed by value; the delegate stored in the field is never modified
                    // in place.
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumed, value);
                    // CompareExchange writes newHandler only when errorHandeler still equals
                    // assumed, and it returns what was there. If another thread changed the field
                    // in between, handler differs from assumed and the loop repeats with the
                    // fresher delegate, so neither subscription is lost.
                    handler = Interlocked.CompareExchange(ref errorHandeler, newHandler, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                EventHandler handler = errorHandeler;
                EventHandler assumed;
                do
                {
                    assumed = handler;
                    // Delegate.Remove drops the last occurrence of value from the invocation list.
                    // If value was never added, the same list comes back and the exchange stores
                    // an equivalent delegate.
                    EventHandler newHandler = (EventHandler)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref errorHandeler, newHandler, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Central reaction to a failed response. Only HttpStatusCode.Forbidden (403) raises
        /// ErrorHandeler, with a null sender and empty EventArgs; every other status returns
        /// without effect, and the calling method maps it to its own result.
        /// </summary>
        void HandleErrorCenter(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                if (errorHandeler != null)
                {
                    errorHandeler(null, new EventArgs());
                }

            }
        }

        #region Register user

        /// <summary>
        /// Registers newUser together with a device and returns the server's LoginReturn, or null
        /// for a non-success status after a 403 has been signalled. Any exception is rethrown as a
        /// new Exception with a connection hint and the original attached as inner exception. This
        /// covers network errors surfacing through .Result, JSON parse errors and a missing result
        /// property.
        /// </summary>
        public LoginReturn RegisterUserDevice(User newUser, CallerApps callerApp)
        {
            try
            {
                HttpResponseMessage hResp;
                var client = new HttpClient();
                // Allows up to 600 seconds instead of HttpClient's default of 100;
                // RegisterMultipleMeasurements uses the same limit.
                client.Timeout = TimeSpan.FromSeconds(600);

                var serializedUser = JsonConvert.SerializeObject(newUser);
                // Wraps the serialized user in the parameter object the service expects. callerApp
                // is sent as its enum number in quotes, so an underlying value of 2 produces
                // {"pUser": {...},"callerApp" : "2"}.
                serializedUser = "{ \"pUser\": " + serializedUser + ",\"callerApp\" : \"" + ((int)callerApp).ToString() + "\"}";

                client.BaseAddress = new Uri(endpoint);
                // StringContent with these arguments sends UTF-8 text with the header
                // Content-Type: text/json; charset=utf-8. Every request body in this class is sent
                // the same way.
                HttpContent content = new System.Net.Http.StringContent(serializedUser, Encoding.UTF8, "text/json");

                // .Result blocks the calling thread until the response arrives. A network failure
                // or timeout surfaces as an AggregateException, which the catch below turns into
                // the user-facing message.
                hResp = client.PostAsync("Users/registerWithDevice", content).Result;
                // IsSuccessStatusCode is true for statuses 200 through 299; any other status takes
                // the failure path below.
                if (hResp.IsSuccessStatusCode)
                {
                    string result = hResp.Content.ReadAsStringAsync().Result;
                    // ToString on a string returns that same string, so SJson is simply the
                    // response text; the same step repeats in most methods here.
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    // The reply is an object holding the operation's result under one property,
                    // here AppUserRegistrationResult. SelectToken returns null when that property
                    // is absent, and the ToString call on the next line then throws into the
                    // catch.
                    JToken returnObj = jsonObj.SelectToken("AppUserRegistrationResult");
                    var loginReturn = JsonConvert.DeserializeObject<LoginReturn>(returnObj.ToString());
                    return loginReturn;
                }

                // For a 403 this raises ErrorHandeler, but the method still returns null
                // afterwards, so callers receive the same value for every failure status.
                HandleErrorCenter(hResp);

                client.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                // The new message replaces the original for display; the original exception stays
                // reachable through InnerException.
                throw new Exception("User registration failed. Please check internet connection and try again!", ex);
            }

        }

        #endregion

        #region support
        /// <summary>
        /// Sends a support message and reports only whether the service answered with a success
        /// status. The response body is not read. A failure status returns false without calling
        /// HandleErrorCenter, so a 403 here raises no event.
        /// </summary>
        public bool SupportRequest(string deviceCode, string bluetooth, string email, int requestType, string content)
        {
            try
            {
                HttpResponseMessage hResp;
                var client = new HttpClient();

                // String fields go through JsonString, so quotes or backslashes in the message are
                // escaped and a null field is sent as an empty string. requestType is written as a
                // quoted number, for example 3 becomes "requestType" : "3".
                var serializedDevice = "{ \"deviceCode\": " + JsonString(deviceCode) + ",\"bluetooth\" : " + JsonString(bluetooth) + ",\"email\" : " + JsonString(email) + ",\"content\" : " + JsonString(content) + ",\"requestType\" : \"" + requestType + "\"}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content2 = new StringContent(serializedDevice, Encoding.UTF8, "text/json");
                hResp = client.PostAsync("Users/sendEmailSupport", content2).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    client.Dispose();
                    return true;
                }

                client.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Send support request failed!", ex);
            }

        }
        #endregion

        /// <summary>
        /// Fetches the current user's data with a GET that carries the session id in its path. It
        /// returns the deserialized GetUserDataResult, or null for a failure status. Exceptions are
        /// wrapped with the message "Unable to get user!".
        /// </summary>
        public User GetUser(string sessionId)
        {
            try
            {
                var client = new HttpClient();
                // The session id is appended to the path as given, without URL encoding, so it has
                // to form a single path segment.
                string uri = endpoint + "users/getData/" + sessionId;
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("GetUserDataResult");
                    var user = JsonConvert.DeserializeObject<User>(returnObj.ToString());
                    return user;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get user!", ex);
            }
        }

        #region Login user

        /// <summary>
        /// Posts the login data to the V2 login operation and returns UserLoginV2Result as a
        /// LoginReturn. A failure status becomes an exception whose message depends on the error
        /// text in the body. The catch rethrows only that message, so callers see "Invalid email
        /// format", "Specified email not registered" or "User Login failed!" directly. Unlike most
        /// methods here, a 403 never reaches HandleErrorCenter.
        /// </summary>
        public LoginReturn Login(Login login)
        {
            try
            {
                // Set before any network work so the flag is already true while the request is
                // pending; each exit below clears it again.
                isLoggingIn = true;
                var client = new HttpClient();

                var serializedUser = JsonConvert.SerializeObject(login);
                // The service expects the login object under pLoginData, so the serialized Login
                // is wrapped as { "pLoginData": <login JSON> }.
                serializedUser = "{ \"pLoginData\": " + serializedUser + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(serializedUser, Encoding.UTF8, "text/json");
                // PostAsync starts the request and task.Result waits for it; keeping the task in a
                // variable does not change the blocking.
                var task = client.PostAsync("V2/Login", content);

                HttpResponseMessage hResp = task.Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;

                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("UserLoginV2Result");
                    var loginReturn = JsonConvert.DeserializeObject<LoginReturn>(returnObj.ToString());
                    isLoggingIn = false;
                    return loginReturn;
                }
                client.Dispose();
                isLoggingIn = false;
                // The error body is read only after the status check fails. The two known messages
                // are matched by substring, with the email format check first, so a body
                // containing both yields "Invalid email format". Any other text falls back to the
                // generic login failure.
                var errorResult = hResp.Content.ReadAsStringAsync().Result;
                if (errorResult.Contains("Invalid email format")) throw new Exception("Invalid email format");
                if (errorResult.Contains("Specified email not registered")) throw new Exception("Specified email not registered");
                throw new Exception("User Login failed!");
            }
            catch (Exception ex)
            {
                isLoggingIn = false;
                // Rethrowing with ex.Message keeps the message chosen above but drops the stack
                // trace and inner exception. For a network failure the message is the
                // AggregateException's own text. isLoggingIn is reset here too, because the
                // exception may come before either reset inside the try.
                throw new Exception(ex.Message);

            }
        }

        /// <summary>
        /// Completes a password reset with the token the user received. It returns
        /// ResetPasswordResult parsed as a LoginReturn, or null for a failure status. Every
        /// argument, including callerApp as a string, is encoded through JsonString, so nulls go
        /// out as empty strings rather than JSON null. Exceptions are wrapped with the login
        /// failure message and the original as inner exception.
        /// </summary>
        public LoginReturn ResetPassword(string email, string token, string newPassword, string callerApp, string deviceCode, string deviceType)
        {
            try
            {
                var client = new HttpClient();
                var serializedUser = "{ \"email\": " + JsonString(email) + ",\"token\" : " + JsonString(token) + ",\"newPassword\" : " + JsonString(newPassword) + ",\"callerApp\" : " + JsonString(callerApp) + ",\"deviceCode\" : " + JsonString(deviceCode) + ",\"deviceType\" : " + JsonString(deviceType) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(serializedUser, Encoding.UTF8, "text/json");
                var task = client.PostAsync("users/resetPassword", content);

                HttpResponseMessage hResp = task.Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;

                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("ResetPasswordResult");
                    var loginReturn = JsonConvert.DeserializeObject<LoginReturn>(returnObj.ToString());
                    return loginReturn;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("User Login failed!", ex);

            }
        }

        /// <summary>
        /// Asks the service to send a reset mail for the given email and platform. It returns
        /// whether ResetPasswordViaMailResult reads as true, or false for a failure status.
        /// </summary>
        public bool ResetPasswordViaMail(string email, string platform)
        {
            try
            {
                var client = new HttpClient();
                var serializedUser = "{ \"email\": " + JsonString(email) + ",\"platform\" : " + JsonString(platform) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(serializedUser, Encoding.UTF8, "text/json");
                var task = client.PostAsync("users/resetPasswordViaMail", content);

                HttpResponseMessage hResp = task.Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;

                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    // Casting the token to string turns a JSON boolean true into "True" and leaves
                    // a JSON string unchanged, so both true and "True" give true. JSON false, a
                    // lower-case "true" string, or a missing property (null) all give false.
                    string returnObj = (string)jsonObj.SelectToken("ResetPasswordViaMailResult");
                    return returnObj == "True";
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to send request for password reset!", ex);

            }
        }
        #endregion

        #region registerDevice
        /// <summary>
        /// Adds user device into the database
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="device"></param>
        /// <returns>True - the save operation is succesfull, false - save operation failed</returns>
        public bool RegisterDevice(string sessionId, Device device)
        {
            try
            {
                var client = new HttpClient();


                var serializedDevice = JsonConvert.SerializeObject(device);
                // The session id goes between literal quotes without escaping, while Json.NET
                // serializes the device under pDevice. For example: { "pSessionId": "abc",
                // "pDevice" : {...} }.
                var requestBody = "{ \"pSessionId\": \"" + sessionId + "\", \"pDevice\" : " + serializedDevice + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");

                HttpResponseMessage hResp = client.PostAsync("devices/register", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    // The (bool) cast needs a value; if RegisterDeviceResult is missing, the cast
                    // throws and the catch reports that assigning the device failed.
                    bool returnObj = (bool)jsonObj.SelectToken("RegisterDeviceResult");
                    return returnObj;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                // A non-success status returns false, the same value as a refusal from the
                // service, after HandleErrorCenter has had the chance to raise ErrorHandeler for a
                // 403.
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to assign device to the user!", ex);

            }
        }

        #endregion

        #region unregisterDevice
        /// <summary>
        /// Detaches the device identified by deviceCode from the session's user. Both strings are
        /// JSON-escaped, and the boolean UnregisterDeviceResult is returned as read. A failure
        /// status gives false, and exceptions are wrapped with the unregister message.
        /// </summary>
        public bool UnRegisterDevice(string sessionId, string deviceCode)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\": " + JsonString(sessionId) + ", \"pDeviceCode\" : " + JsonString(deviceCode) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("devices/unregister", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    bool returnObj = (bool)jsonObj.SelectToken("UnregisterDeviceResult");
                    return returnObj;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to unregister the device for the user!", ex);

            }

        }
        #endregion

        #region UpdateContactInfo
        /// <summary>
        /// Saves contact information and returns the integer UpdateUserContactInfoResult from the
        /// service. -1 stands for a non-success status, and exceptions are wrapped as a profile
        /// update failure.
        /// </summary>
        public int UpdateUserContactInfo(string sessionId, ContactInfo contactInfo)
        {
            try
            {
                var client = new HttpClient();

                var serializedCinf = JsonConvert.SerializeObject(contactInfo);
                // Session id quoted as is; the contact info is serialized by Json.NET under pCinf.
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pCinf\": " + serializedCinf + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("users/updateContactInfo", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    // (int) requires the token to hold a number or numeric text. A missing result
                    // property makes the cast throw, which is wrapped as "Updating profile
                    // failed!".
                    int returnObj = (int)jsonObj.SelectToken("UpdateUserContactInfoResult");
                    return returnObj;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                return -1;
            }
            catch (Exception ex)
            {
                throw new Exception("Updating profile failed!", ex);
            }

        }
        #endregion

        #region GetProfileData
        /// <summary>
        /// Fetches another user's profile through a GET with the session id and userId in the path.
        /// Unlike GetUser, a failure status throws rather than returning null.
        /// </summary>
        public User GetProfileData(string sessionId, string userId)
        {
            try
            {
                var client = new HttpClient();
                string uri = endpoint + "/users/getProfile/" + sessionId + "/" + userId;
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetProfileDataResult");
                    var user = JsonConvert.DeserializeObject<User>(returnObj.ToString());
                    return user;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                // This exception is caught immediately by the catch below and becomes the
                // InnerException of the connection message.
                throw new Exception("Service response error!");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get user. Please check internet connection and try again!", ex);
            }
        }

        #endregion

        #region UpdateProfile
        /// <summary>
        /// Saves the profile and returns an int chosen by case: the service's UpdateProfileResult
        /// on success, 409 on Conflict, 403 on Forbidden and -1 for any other failure. Exceptions
        /// are wrapped as "Updating profile failed!".
        /// </summary>
        public int UpdateProfile(string sessionId, User pUser)
        {
            try
            {
                var client = new HttpClient();

                var serializedUser = JsonConvert.SerializeObject(pUser);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUser\": " + serializedUser + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("users/updateProfile", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    int returnObj = (int)jsonObj.SelectToken("UpdateProfileResult");
                    return returnObj;
                }
                else if (hResp.StatusCode == HttpStatusCode.Conflict)
                {
                    // Returned before HandleErrorCenter is called; a Conflict is never a 403, so
                    // the event could not fire for it anyway.
                    return 409;
                }
                HandleErrorCenter(hResp);

                client.Dispose();
                // HandleErrorCenter has already raised ErrorHandeler for a 403, so a 403 response
                // returns 403 here, while a 500 or 404 returns -1.
                return hResp.StatusCode == HttpStatusCode.Forbidden ? 403 : -1;
            }
            catch (Exception ex)
            {
                throw new Exception("Updating profile failed!", ex);
            }
        }
        #endregion

        #region DeleteUser

        /// <summary>
        /// Deactivates the session's account. Success returns whether DeleteUserResult reads as
        /// True, and a 403 returns false after ErrorHandeler is raised. Any other failure status
        /// throws, and the catch wraps that again as "Unable to deactivate!" with the first
        /// exception inside.
        /// </summary>
        public bool DeleteUser(string sessionId)
        {
            try
            {
                var client = new HttpClient();
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("Users/delete", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("DeleteUserResult");
                    return returnObj == "True" ? true : false;
                }
                else
                {
                    HandleErrorCenter(hResp);
                    // Forbidden has already been signalled through the event, so the method
                    // answers false quietly instead of throwing.
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("It's not possible to remove user");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to deactivate!", ex);
            }

        }
        #endregion

        #region IsEmailTaken

        /// <summary>
        /// Checks whether an email is in use for a caller app via GET util/emailTaken/{email}/{app
        /// number}. A callerApp with underlying value 1 ends the path in /1. The email is placed in
        /// the path as given.
        /// </summary>
        public bool IsEmailTaken(string email, CallerApps callerApp)
        {
            try
            {

                var client = new HttpClient();
                string uri = endpoint + "util/emailTaken/" + email + "/" + (((int)callerApp)).ToString();
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("EmailTakenResult");
                    return returnObj == "True" ? true : false;
                }

                // Any non-success status throws, 403 included, and HandleErrorCenter is not
                // called, so this check never raises ErrorHandeler; the catch adds the connection
                // hint.
                client.Dispose();
                throw new Exception("Service response error!");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check if the email is already taken. Please check internet connection and try again!", ex);
            }
        }
        #endregion

        #region IsUsernameTaken
        /// <summary>
        /// Username counterpart of IsEmailTaken, using util/usernameTaken and UsernameTakenResult
        /// with the same success comparison and the same throwing on any failure status.
        /// </summary>
        public bool IsUsernameTaken(string username, CallerApps callerApp)
        {
            try
            {
                var client = new HttpClient();
                string uri = endpoint + "util/usernameTaken/" + username + "/" + (((int)callerApp)).ToString();
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("UsernameTakenResult");
                    return returnObj == "True" ? true : false;
                }

                client.Dispose();
                throw new Exception("Service response error!");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check if the username is already taken. Please check internet connection and try again!", ex);
            }

        }
        #endregion

        #region SetPicture

        /// <summary>
        /// Uploads a profile picture as a base64 string inside the JSON body and returns
        /// SetPictureResult as text. Failures come back as string sentinels: "403" for Forbidden
        /// and an empty string for any other status. HandleErrorCenter is not called here.
        /// </summary>
        public string SetPicture(string sessionId, byte[] picture)
        {
            try
            {
                var client = new HttpClient();
                // The 240-second limit applies to the whole upload. Base64 grows the payload by a
                // third, e.g. 300,000 picture bytes become 400,000 characters in the body.
                client.Timeout = TimeSpan.FromSeconds(240);
                // Convert.ToBase64String throws on a null array; the catch reports that as an
                // upload failure.
                string pictureBytes = Convert.ToBase64String(picture);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pictureBytes\": \"" + pictureBytes + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("Users/setProfilePicture", content).Result;
                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("SetPictureResult");
                    return returnObj;
                }

                client.Dispose();
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Callers compare against the literal "403" to tell a rejected session from
                    // other failures, which give the empty string.
                    return "403";
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to upload profile picture", ex);
            }
        }
        #endregion

        #region AddFriend
        /// <summary>
        /// Sends a friend request to pDestinationUserId. Success returns whether AddFriendResult
        /// reads as True, a 403 returns false after ErrorHandeler is raised, and other failure
        /// statuses throw.
        /// </summary>
        public bool AddFriend(string sessionId, string pDestinationUserId)
        {
            try
            {
                var client = new HttpClient();

                // Both ids go between literal quotes without escaping, e.g. { "pSessionId" : "s1",
                // "pUserId": "u2" }.
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUserId\": \"" + pDestinationUserId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("friends/add", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("AddFriendResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to send friend request!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message survives. Callers see "Failed to send friend request!" from the
                // branch above, or, for a network error, the AggregateException's own message,
                // with no inner exception either way.
                throw new Exception(ex.Message);
            }

        }

        #endregion

        #region RemoveFriend
        /// <summary>
        /// Ends a friendship with pDestinationUserId through friends/unfriend. The body shape and
        /// the True / false-on-403 / throw handling match AddFriend.
        /// </summary>
        public bool RemoveFriend(string sessionId, string pDestinationUserId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUserId\": \"" + pDestinationUserId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("friends/unfriend", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("RemoveFriendResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to unfriend!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region AcceptFriend
        /// <summary>
        /// Accepts a pending friend request from pUserId and can also pass the notification that
        /// carried it. When notificationId is left null, string concatenation inserts nothing, so
        /// the body holds "pNotid" : "" rather than JSON null.
        /// </summary>
        public bool AcceptFriend(string sessionId, string pUserId, string notificationId = null)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUserId\": \"" + pUserId + "\", \"pNotid\" : \"" + notificationId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("friends/accept", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("AcceptFriendResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to accept friend request!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region DeclineFriend 
        /// <summary>
        /// Mirror of AcceptFriend against friends/decline, with the same body, the same empty
        /// pNotid when no notification id is given, and the same result handling.
        /// </summary>
        public bool DeclineFriend(string sessionId, string pUserId, string notificationId = null)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUserId\": \"" + pUserId + "\", \"pNotid\" : \"" + notificationId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("friends/decline", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("DeclineFriendResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to decline friend request!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region GetFriends

        /// <summary>
        /// Returns the friend list as MiniUser objects. Any failure status throws after
        /// HandleErrorCenter, so unlike the boolean methods a 403 here surfaces as an exception
        /// rather than false.
        /// </summary>
        public List<MiniUser> GetFriends(string sessionId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("users/getFriends", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetFriendsResult");
                    var friends = JsonConvert.DeserializeObject<List<MiniUser>>(returnObj.ToString());
                    return friends;
                }
                HandleErrorCenter(hResp);

                client.Dispose();
                throw new Exception("Failed to retrieve friends list!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }


        #endregion

        #region Groups

        #region RegisterPopulation
        /// <summary>
        /// Creates a group and returns an int chosen by case: the parsed RegisterPopulationResult
        /// on success, 409 on Conflict and 403 on Forbidden. Any other status throws "Register
        /// group operation failed!", and the catch rethrows only that message.
        /// </summary>
        public int RegisterGroup(string pSessionId, Population group)
        {
            try
            {
                var client = new HttpClient();
                var serializedPopulation = JsonConvert.SerializeObject(group);
                // The group is serialized by Json.NET under pGroup; the session id is quoted
                // without escaping.
                var requestBody = "{ \"pSessionId\" : \"" + pSessionId + "\",  \"pGroup\": " + serializedPopulation + " }";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage httpResp = client.PostAsync("groups/register", content).Result;

                if (httpResp.IsSuccessStatusCode)
                {
                    string result = httpResp.Content.ReadAsStringAsync().Result;
                    String json = (result).ToString();
                    JObject jsonObj = JObject.Parse(json);
                    string returnObj = (string)jsonObj.SelectToken("RegisterPopulationResult");
                    // The result is read as a string and parsed with int.Parse, so a JSON number
                    // 17 or the string "17" both give 17. A missing property gives null, and
                    // int.Parse then throws into the catch.
                    return int.Parse(returnObj);
                }
                else if (httpResp.StatusCode == HttpStatusCode.Conflict)
                {
                    return 409;
                }
                HandleErrorCenter(httpResp);
                // Reached only after HandleErrorCenter, so a 403 has raised ErrorHandeler before
                // the number is returned.
                if (httpResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    return 403;
                }
                client.Dispose();
                throw new Exception("Register group operation failed!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region UpdatePopulation
        /// <summary>
        /// Saves changes to an existing group under pGroup and returns UpdatePopulationResult, or
        /// 409 on Conflict. Every other failure, 403 included, throws and is wrapped with the
        /// connection hint.
        /// </summary>
        public int UpdatePopulation(string sessionId, Population population)
        {
            try
            {
                var client = new HttpClient();
                var serializedPopulation = JsonConvert.SerializeObject(population);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pGroup\": " + serializedPopulation + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/update", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    // Cast to int as in UpdateUserContactInfo; a missing property throws into the
                    // catch.
                    int returnObj = (int)jsonObj.SelectToken("UpdatePopulationResult");
                    return returnObj;
                }
                else if (hResp.StatusCode == HttpStatusCode.Conflict)
                {
                    return 409;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Service error");
            }
            catch (Exception ex)
            {
                throw new Exception("Updating group failed! Please check internet connection and try again!", ex);
            }

        }
        #endregion

        #region JoinGroup
        /// <summary>
        /// Adds pUserId to group pGroupId; all three ids are quoted as JSON strings without
        /// escaping. Result handling matches the friend methods: a True result, false on 403 and an
        /// exception otherwise.
        /// </summary>
        public bool JoinGroup(string sessionId, string pUserId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUserId\": \"" + pUserId + "\",  \"pGroupId\": \"" + pGroupId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/join", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("JoinGroupResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to join group!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region DeletePopulation
        /// <summary>
        /// Deletes group pGroupId through groups/delete. It returns the DeletePopulationResult
        /// comparison on success, false on 403, and throws "Failed to delete group!" for other
        /// statuses.
        /// </summary>
        public bool DeletePopulation(string sessionId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pGroupId\": \"" + pGroupId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/delete", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("DeletePopulationResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to delete group!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region RemoveMember
        /// <summary>
        /// Removes pUserId from group pGroupId through groups/removeMember, with the same quoted
        /// body and the same True / false / throw handling as JoinGroup.
        /// </summary>
        public bool RemoveMember(string sessionId, string pUserId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pUserId\": \"" + pUserId + "\",  \"pGroupId\": \"" + pGroupId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/removeMember", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("RemoveMemberResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to remove group member!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region LeaveGroup

        /// <summary>
        /// Takes the session's user out of a group; the outcome is mapped the same way as in the
        /// other group membership calls.
        /// </summary>
        public bool LeaveGroup(string sessionId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();


                // pGroupId is inserted without quotes, so it must already be valid JSON, typically
                // a number: "42" yields "pGroupId": 42. AcceptInvitation, DeclineInvitation,
                // DeleteNotification, ToggleReceiveNotifications, InviteUsers and the two
                // membership calls insert their ids the same bare way.
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pGroupId\": " + pGroupId + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/leave", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("LeaveGroupResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to leave group!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region GetPopulationsMembersAvgScored
        /// <summary>
        /// Dobavlja listu svih clanova iz grupe sa njihovim osnovnim profil podacima i 
        /// prosecnim skorom za svaki cilj
        /// </summary>
        /// <param name="sessionId">Sesija ulogovanog usera</param>
        /// <param name="groupId">gid grupe za koju se trazi lista</param>
        /// <returns>Lista clanova grupe</returns>
        public List<UserGoalMiniStat> GetPopulationMembersAvgScored(string sessionId, string groupId)
        {
            // A 403 yields null after ErrorHandeler is raised, and any other failure status
            // throws. Success returns the list deserialized from
            // GetPopulationMembersAvgScoredResult, so callers handle null apart from an empty
            // list.
            try
            {
                var client = new HttpClient();

                // Ids are quoted without escaping; the group id travels as pGroupId here but as
                // pPopId in the two goal calls below.
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\", \"pGroupId\": \"" + groupId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("statistics/groups/members/avg", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetPopulationMembersAvgScoredResult");
                    var members = JsonConvert.DeserializeObject<List<UserGoalMiniStat>>(returnObj.ToString());
                    return members;
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // Returns without disposing the client on this path; the caller only sees
                        // null.
                        return null;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to retrieve group memebers list!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region GetPopulationsAllGoalData
        /// <summary>
        /// Dobavlja podatke o ciljevima u grupi
        /// </summary>
        /// <param name="sessionId">Sesija ulogovanog korisnika</param>
        /// <param name="groupId">gid grupe za koju se zahtevaju ciljevi</param>
        /// <returns>Lista ciljeva u grupi</returns>
        public List<GoalDisplay> GetPopulationAllGoalData(string sessionId, string groupId, string fetchDate)
        {
            // Unlike the neighbouring group calls, every value here goes through JsonString, so
            // nulls become empty strings. fetchDate is passed exactly as the caller formatted it.
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : " + JsonString(sessionId) + ", \"pPopId\": " + JsonString(groupId) + ", \"fetchDate\": " + JsonString(fetchDate) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/getAllGoalData", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    // The reply property is GetPopulationsAllGoalDataResult, with "Populations",
                    // and must match the reply exactly; otherwise ToString on the null token
                    // throws into the catch.
                    var returnObj = jsonObj.SelectToken("GetPopulationsAllGoalDataResult");
                    var member = JsonConvert.DeserializeObject<List<GoalDisplay>>(returnObj.ToString());
                    return member;
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // A 403 gives null after the event, while other statuses throw; callers of
                        // this method see both outcomes.
                        return null;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to retrieve groups goals list!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region GetPopulationsGoalSettings
        /// <summary>
        /// Dobavlja podatke o ciljevima u grupi
        /// </summary>
        /// <param name="sessionId">Sesija ulogovanog korisnika</param>
        /// <param name="groupId">gid grupe za koju se zahtevaju ciljevi</param>
        /// <returns>Lista ciljeva u grupi</returns>
        public List<GoalSettings> GetPopulationsGoalSettings(string sessionId, string groupId)
        {
            // Same request shape as GetPopulationAllGoalData without a date, with quoted but
            // unescaped ids. Here every failure status throws, so a 403 raises ErrorHandeler and
            // then an exception rather than returning null.
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\", \"pPopId\": \"" + groupId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/getGoalSettings", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetPopulationsGoalSettingsResult");
                    var member = JsonConvert.DeserializeObject<List<GoalSettings>>(returnObj.ToString());
                    return member;
                }
                else
                {
                    HandleErrorCenter(hResp);
                    client.Dispose();
                    throw new Exception("Failed to retrieve groups goals list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region GetMyGroups

        /// <summary>
        /// Lists the groups the session's user belongs to, posting to users/getMyJoined and reading
        /// GetMyGroupsResult as MiniGroup objects; failure statuses throw.
        /// </summary>
        public List<MiniGroup> GetMyGroups(string sessionId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("users/getMyJoined", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetMyGroupsResult");
                    var member = JsonConvert.DeserializeObject<List<MiniGroup>>(returnObj.ToString());
                    return member;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                throw new Exception("Failed to retrieve groups list!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        #endregion

        #region GetGroupData

        /// <summary>
        /// Loads one group through a GET with the session and group ids in the path. A failure
        /// status returns null, and exceptions are wrapped with the same "Unable to get user!"
        /// message GetUser uses.
        /// </summary>
        public Population GetPopulationData(string sessionId, string groupId)
        {
            try
            {
                var client = new HttpClient();
                string uri = endpoint + "groups/getGroup/" + sessionId + "/" + groupId;
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("GetPopulationDataResult");
                    var population = JsonConvert.DeserializeObject<Population>(returnObj.ToString());
                    return population;
                }

                HandleErrorCenter(hResp);

                client.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get user!", ex);
            }
        }

        #endregion

        #region SearchGroups
        /// <summary>
        /// Sends the serialized GroupFilter under pGroupFilter to groups/filtered and returns the
        /// matching groups; failure statuses throw "Failed to retrieve groups list!".
        /// </summary>
        public List<MiniGroup> SearchGroups(string sessionId, Filters.GroupFilter groupFilter)
        {
            try
            {
                var client = new HttpClient();

                var serializedFilter = JsonConvert.SerializeObject(groupFilter);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pGroupFilter\": " + serializedFilter + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/filtered", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("SearchGroupsResult");
                    var groups = JsonConvert.DeserializeObject<List<MiniGroup>>(returnObj.ToString());
                    return groups;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Failed to retrieve groups list!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region PostBoardMessage
        /// <summary>
        /// Posts msg under pMsg and returns the BoardPost deserialized from PostBoardMessageResult;
        /// failure statuses throw "Failed to post board message!".
        /// </summary>
        public BoardPost PostBoardMessage(string sessionId, BoardMsg msg)
        {
            try
            {
                var client = new HttpClient();

                var serializedFilter = JsonConvert.SerializeObject(msg);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pMsg\": " + serializedFilter + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/postMessage", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("PostBoardMessageResult");
                    var groups = JsonConvert.DeserializeObject<BoardPost>(returnObj.ToString());
                    return groups;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Failed to post board message!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region DeleteGroupBoardMessage
        /// <summary>
        /// Deletes a board message and reports the outcome only as a boolean. Every failure status
        /// and every exception, network errors included, becomes false, so false alone does not say
        /// whether the service refused or could not be reached.
        /// </summary>
        public bool DeleteBoardMessage(string sessionId, long msgId)
        {
            try
            {
                var client = new HttpClient();

                // msgId is written as a quoted string, e.g. 15 becomes "pMsgId" : "15".
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pMsgId\" : \"" + msgId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/deleteMessage", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("DeleteBoardMessageResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region SearchBoardMessages
        /// <summary>
        /// Returns the board posts matching the serialized BoardMsgFilter sent under pMsgFilter;
        /// failure statuses throw "Failed to get board message!".
        /// </summary>
        public List<BoardPost> SearchBoardMessages(string sessionId, Filters.BoardMsgFilter msgFilter)
        {
            try
            {
                var client = new HttpClient();

                var serializedFilter = JsonConvert.SerializeObject(msgFilter);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pMsgFilter\": " + serializedFilter + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/getMessages", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("SearchBoardMessagesResult");
                    var posts = JsonConvert.DeserializeObject<List<BoardPost>>(returnObj.ToString());
                    return posts;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Failed to get board message!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
        #endregion

        #region Goals

        #region RegisterGoal
        /// <summary>
        /// Creates a goal and returns its GoalSettings as the service stored them. Failure statuses
        /// throw after HandleErrorCenter, and the catch rethrows only the message.
        /// </summary>
        public GoalSettings RegisterGoal(string pSessionId, Goal pGoal)
        {
            try
            {
                var client = new HttpClient();

                var serializedGoal = JsonConvert.SerializeObject(pGoal);
                // Verbatim strings use doubled quotes for one quote, so this builds {"pSessionId"
                // : "<id>", "pGoal" : <goal JSON>}. The line break and tabs inside are ordinary
                // JSON whitespace.
                var requestBody = @"{""pSessionId"" : """ + pSessionId + @""", 
					""pGoal"" : " + serializedGoal + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("goals/register", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    // GetReturnObjectFromResponse reads and parses the body and picks
                    // RegisterGoalResult. ToString on the token gives back its JSON text, which is
                    // then deserialized into GoalSettings.
                    string goalsForDay = GetReturnObjectFromResponse(hResp, "RegisterGoalResult").ToString();
                    var result = JsonConvert.DeserializeObject<GoalSettings>(goalsForDay);
                    return result;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Registering goal failed.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region DeleteGoal
        /// <summary>
        /// Deletes a goal by id, sent as a quoted string (goalId 8 becomes "pGoalId":"8"). It
        /// returns a True result on success and false on 403, and throws otherwise; the catch keeps
        /// the original exception as inner.
        /// </summary>
        public bool DeleteGoal(string sessionId, long goalId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{\"pSessionId\": \"" + sessionId + "\", \"pGoalId\":\"" + goalId.ToString() + "\"}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("goals/delete", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    // The string cast yields "True" for a JSON true as well as for the string
                    // "True", and null for a missing property, which compares false.
                    string returnObj = (string)GetReturnObjectFromResponse(hResp, "DeleteGoalResult");
                    return returnObj == "True";
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                client.Dispose();
                throw new Exception("Updating goal value failed.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }

        }
        #endregion

        #region Getting goals overview
        /// <summary>
        /// Dobavlja podatke o ciljevima za zadatog korisnika sa value/target vrednostima 
        /// po danima, kao i positive/negative achivement za mesec u kom se dan nalazi ili nedelju u kojoj se pomenuti dan nalazi. 
        /// Takodje, dobavlja se i broj izdvojenih ciljeva koji ispunjavaju ogranicavajuce uslove
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="userId"></param>
        /// <returns>GoalOverview objekat</returns>
        public GoalOverview GetGoalsOverviewForUser(string sessionId, string userId)
        {
            try
            {
                var client = new HttpClient();

                // Both ids go between literal quotes without escaping, e.g. {"pSessionId": "s1",
                // "pUserId":"u2"}.
                string requestBody = "{\"pSessionId\": \"" + sessionId + "\", \"pUserId\":\"" + userId + "\"}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("goals/forUser", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("GetGoalsOverviewForUserResult");
                    GoalOverview overview = JsonConvert.DeserializeObject<GoalOverview>(returnObj.ToString());
                    return overview;
                }
                // A 403 returns null after ErrorHandeler is raised. Other failure statuses throw
                // "Failed to get goals overview for user.", which the catch rethrows with the same
                // message and the first exception as inner.
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    return null;
                }
                client.Dispose();
                throw new Exception("Failed to get goals overview for user.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
        #endregion

        #region UpdateWeightGoalValue
        /// <summary>
        /// Sets a weight goal's target in both unit systems from a given tracking start. It returns
        /// a True result on success and false on 403, and throws otherwise.
        /// </summary>
        public bool UpdateWeightGoalValue(string pSessionId, long goalId, string valueImperial, string valueMetric, string goalTrackingStart)
        {
            try
            {
                var client = new HttpClient();

                // goalId is written as a bare JSON number (7 becomes "goalId":7), while the values
                // and the start are escaped strings, so null values arrive as empty strings.
                var requestBody = "{\"pSessionId\": " + JsonString(pSessionId) + ", \"goalId\":" + goalId.ToString() + ", \"valueImperial\": " + JsonString(valueImperial) + ", \"valueMetric\": " + JsonString(valueMetric) + ", \"goalTrackingStart\": " + JsonString(goalTrackingStart) + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");

                HttpResponseMessage hResp = client.PostAsync("goals/updateTargetWeight", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string returnObj = (string)GetReturnObjectFromResponse(hResp, "UpdateWeightGoalValueResult");
                    return returnObj == "True";
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                client.Dispose();
                throw new Exception("Updating goal value failed.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }

        }
        #endregion

        #region UpdateGoalValueAllDays
        /// <summary>
        /// Same body as UpdateWeightGoalValue, except gid is sent as the bare number
        /// goalDefaultsId. It posts to goals/updateAll and reads UpdateGoalValueAllDaysResult.
        /// </summary>
        public bool UpdateGoalValueAllDays(string pSessionId, int gid, string valueImperial, string valueMetric, string goalTrackingStart)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{\"pSessionId\": " + JsonString(pSessionId) + ", \"goalDefaultsId\":" + gid.ToString() + ", \"valueImperial\": " + JsonString(valueImperial) + ", \"valueMetric\": " + JsonString(valueMetric) + ", \"goalTrackingStart\": " + JsonString(goalTrackingStart) + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");

                HttpResponseMessage hResp = client.PostAsync("goals/updateAll", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string returnObj = (string)GetReturnObjectFromResponse(hResp, "UpdateGoalValueAllDaysResult");
                    return returnObj == "True";
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                client.Dispose();
                throw new Exception("Updating goal value failed.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
        #endregion

        #region UpdateGoalValuePerDay
        /// <summary>
        /// Sends the imperial and metric values as two JSON arrays alongside goalDefaultsId and the
        /// tracking start. It returns a True result on success and false on 403, and throws
        /// otherwise.
        /// </summary>
        public bool UpdateGoalValuePerDay(string pSessionId, int goalDefaultsId, List<string> valueImperial, List<string> valueMetric, string goalTrackingStart)
        {
            try
            {
                var client = new HttpClient();

                var serializedValueImperial = JsonConvert.SerializeObject(valueImperial);
                var serializedValueMetric = JsonConvert.SerializeObject(valueMetric);
                // Json.NET turns each list into an array such as ["10","12"], and a null list into
                // null. The two arrays are sent as given, so pairing them by position is left to
                // the service.
                var requestBody = "{\"pSessionId\": " + JsonString(pSessionId) + ", \"goalDefaultsId\":" + goalDefaultsId.ToString() + ", \"valueImperial\": " + serializedValueImperial + ", \"valueMetric\": " + serializedValueMetric + ", \"goalTrackingStart\": " + JsonString(goalTrackingStart) + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");


                HttpResponseMessage hResp = client.PostAsync("goals/updatePerDay", content).Result;
                if (hResp.IsSuccessStatusCode)
                {
                    string returnObj = (string)GetReturnObjectFromResponse(hResp, "UpdateGoalValuePerDayResult");
                    return returnObj == "True";
                }


                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                client.Dispose();
                throw new Exception("Updating goal values failed.");
            }
            catch (Exception ex)
            {
                // Passing ex.InnerException rather than ex keeps the caught message but attaches
                // only its inner exception. For the "Updating goal values failed." thrown above,
                // the new exception therefore has no inner exception at all.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        #endregion

        #endregion

        #region Measurement

        /// <summary>
        /// Provides a method to upload measurements that are not synchronized after the last login
        /// </summary>
        /// <param name="pSessionId">User session id</param>
        /// <param name="pMeasurements">Collection of measurements to be synchronized</param>
        /// <returns>True on success, false when access is forbidden, exception on failure</returns>
        public bool RegisterMultipleMeasurements(string pSessionId, List<Measurement> pMeasurements)
        {
            try
            {
                var client = new HttpClient();

                // Raises the timeout to 600 seconds from HttpClient's default of 100 for this
                // upload.
                client.Timeout = TimeSpan.FromSeconds(600);

                var serializedMeasurements = JsonConvert.SerializeObject(pMeasurements);
                // Json.NET serializes the measurement list as a JSON array under pMeasurements;
                // the session id is quoted without escaping.
                var measurementsParam = "{ \"pSessionId\" : \"" + pSessionId + "\",  \"pMeasurements\": " + serializedMeasurements + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(measurementsParam, Encoding.UTF8, "text/json");

                HttpResponseMessage hResp = client.PostAsync("measurements/registerMultiple", content).Result;

                // Success is decided by status alone and the reply body is not read; the client is
                // disposed before returning.
                if (hResp.IsSuccessStatusCode)
                {
                    client.Dispose();
                    return true;
                }

                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                client.Dispose();
                throw new Exception("Uploading measurements failed!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        #region GetMeasurementsLastSynceDateFromDate

        /// <summary>
        /// Sends the caller's last-sync dates under listLastSynDates and returns the measurements
        /// found in CheckAndReturnIfAnyMeasurementsChangeResult. A failure status and any exception
        /// both produce a new empty list, so an empty result means either nothing was returned or
        /// the request did not complete.
        /// </summary>
        public List<Measurement> GetMeasurementsLastSynceDateFromDate(string sessionId, List<SyncDate> filter)
        {
            try
            {
                var client = new HttpClient();

                var serializedFilter = JsonConvert.SerializeObject(filter);
                var objFilter = "{ \"pSessionId\" : \"" + sessionId + "\",  \"listLastSynDates\": " + serializedFilter + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(objFilter, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("measurements/checkAndReturnIfAnyMeasurementsChange", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = (jsonObj.SelectToken("CheckAndReturnIfAnyMeasurementsChangeResult")).ToString();
                    var measurements = JsonConvert.DeserializeObject<List<Measurement>>(returnObj);
                    return measurements;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                return new List<Measurement>();
            }
            catch (Exception)
            {
                // Any exception, including a missing result property or a network error, is
                // swallowed here and the caller gets an empty list.
                return new List<Measurement>();
            }

        }


        #endregion
        #region GetFilteredMeasurements

        /// <summary>
        /// Queries measurement database by specified conditions
        /// </summary>
        /// <param name="sessionId">Current user session id</param>
        /// <param name="filter">Filter conditions object</param>
        /// <returns>Filtered list of measurements</returns>
        public List<Measurement> GetFilteredMeasurements(string sessionId, Filters.MeasurementsFilter filter)
        {
            try
            {
                var client = new HttpClient();

                var serializedFilter = JsonConvert.SerializeObject(filter);
                // The filter is serialized under pMeasureFilter. Failure statuses throw "Getting
                // measurements failed!", and the catch rethrows only the message.
                var measurementFilter = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pMeasureFilter\": " + serializedFilter + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(measurementFilter, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("measurements/filtered", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = (jsonObj.SelectToken("GetFilteredMeasurementsResult")).ToString();
                    var measurements = JsonConvert.DeserializeObject<List<Measurement>>(returnObj);
                    return measurements;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Getting measurements failed!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #endregion

        #region searchProfiles
        /// <summary>
        /// Sends the ProfileFilter under pPfilter to users/filtered and returns matching users as
        /// MiniUser objects. Failure statuses throw with the same message text that GetFriends
        /// uses.
        /// </summary>
        public List<MiniUser> SearchProfiles(string sessionId, Filters.ProfileFilter profileFilter)
        {
            try
            {
                var client = new HttpClient();

                var serializedFilter = JsonConvert.SerializeObject(profileFilter);
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pPfilter\": " + serializedFilter + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("users/filtered", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("SearchProfilesResult");
                    var friends = JsonConvert.DeserializeObject<List<MiniUser>>(returnObj.ToString());
                    return friends;
                }
                HandleErrorCenter(hResp);

                client.Dispose();
                throw new Exception("Failed to retrieve friends list!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region Notifications

        #region GetFilteredNotifications
        /// <summary>
        /// Sends the NotificationsFilter under pFilter and returns the notifications in
        /// GetFilteredNotificationsResult; failure statuses throw "Failed to retrieve notifications
        /// list!".
        /// </summary>
        public List<Notification> GetFilteredNotifications(string pSessionId, Filters.NotificationsFilter pFilter)
        {
            try
            {
                var client = new HttpClient();

                var serializedNotificationWrite = JsonConvert.SerializeObject(pFilter);
                var requestBody = "{ \"pSessionId\" : \"" + pSessionId + "\",  \"pFilter\": " + serializedNotificationWrite + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("notifications/filtered", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetFilteredNotificationsResult");
                    var notifications = JsonConvert.DeserializeObject<List<Notification>>(returnObj.ToString());
                    return notifications;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Failed to retrieve notifications list!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        #endregion

        #region GetInboxMessages
        /// <summary>
        /// Fetches inbox messages for the session from inbox/all; the reply property is
        /// GetInboxNotificationsResult. Every failure, whether a status or an exception, yields
        /// null rather than an empty list.
        /// </summary>
        public List<NotificationMessage> GetInboxMessages(string pSessionId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{\"pSessionId\" : \"" + pSessionId + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("inbox/all", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("GetInboxNotificationsResult");
                    var notifications = JsonConvert.DeserializeObject<List<NotificationMessage>>(returnObj.ToString());
                    return notifications;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region DeleteNotification
        public bool DeleteNotification(string pSessionId, string pNotId)
        {
            try
            {

                var client = new HttpClient();

                // pNotId is inserted unquoted, so it must be valid JSON such as a number; a 403
                // gives false and other failure statuses throw.
                var requestBody = "{ \"pSessionId\" : \"" + pSessionId + "\",  \"pNotId\": " + pNotId + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("notifications/delete", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("DeleteNotificationResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to delete notification!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #endregion

        #region InviteUsers
        /// <summary>
        /// Sends group invitation to selected users
        /// </summary>
        /// <param name="pSessionId">Session id of current user</param>
        /// <param name="pUserIds">User ids to which we want to send invite</param>
        /// <param name="pGroupId">Group id for which we send invitation</param>
        /// <returns>List with attempted user ids with result of successfull sending of mail notification</returns>
        public List<bool> InviteUsers(string pSessionId, List<string> pUserIds, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var userIdsSerialized = JsonConvert.SerializeObject(pUserIds);
                // User ids are serialized as a JSON string array, e.g. ["u1","u2"], while pGroupId
                // is inserted bare.
                var requestBody = "{\"pSessionId\": \"" + pSessionId + "\", \"pUserIds\":" + userIdsSerialized + ", \"pGroupId\": " + pGroupId + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent inviteContent = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/inviteMultiple", inviteContent).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = jsonObj.SelectToken("InviteUsersResult");
                    List<string> emailResult = JsonConvert.DeserializeObject<List<string>>(returnObj.ToString());
                    // Each string from InviteUsersResult maps to true only when it equals "True",
                    // keeping the server's order. ["True","False"] becomes [true,false], and any
                    // other text, such as "true", becomes false.
                    List<bool> inviteResult = emailResult.Select(item => item == "True").ToList();
                    return inviteResult;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Invite users operation failed.");
            }
            catch (Exception ex)
            {
                // The new exception keeps the caught message. For a failure status, "Invite users
                // operation failed." has no inner exception, while an AggregateException from
                // .Result passes on its first inner network error.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        #endregion

        #region ConfirmMembership
        /// <summary>
        /// Confirms pUserId's membership of pGroupId, both written as bare JSON values, and returns
        /// ConfirmMembershipResult as text. A JSON boolean comes back as "True" or "False", and a
        /// missing property as null. Failure statuses throw.
        /// </summary>
        public string ConfirmMembership(string pSessionId, string pUserId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{\"pSessionId\": \"" + pSessionId + "\", \"pUserId\":" + pUserId + ", \"pGroupId\": " + pGroupId + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/confirmMembership", content).Result;
                if (hResp.IsSuccessStatusCode)
                {
                    string returnObj = (string)GetReturnObjectFromResponse(hResp, "ConfirmMembershipResult");
                    return returnObj;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Confirming membership failed.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        #endregion

        #region DeclineMembership
        /// <summary>
        /// Counterpart of ConfirmMembership that posts to groups/declineMembership and returns
        /// DeclineMembershipResult as text, with the same body shape and error handling.
        /// </summary>
        public string DeclineMembership(string pSessionId, string pUserId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{\"pSessionId\": \"" + pSessionId + "\", \"pUserId\":" + pUserId + ", \"pGroupId\": " + pGroupId + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/declineMembership", content).Result;
                if (hResp.IsSuccessStatusCode)
                {
                    string returnObj = (string)GetReturnObjectFromResponse(hResp, "DeclineMembershipResult");
                    return returnObj;
                }
                HandleErrorCenter(hResp);
                client.Dispose();
                throw new Exception("Declining membership failed.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        #endregion

        #region AcceptInvitation
        /// <summary>
        /// Accepts the session user's invitation to a group. The group id goes in bare, and the
        /// method returns a True result on success, false on 403, and throws on other failures.
        /// </summary>
        public bool AcceptInvitation(string sessionId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();


                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pGroupId\": " + pGroupId + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/acceptInvitation", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("AcceptInvitationResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to accept group invitation!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region DeclineInvitation 
        /// <summary>
        /// Declines a group invitation through groups/declineInvitation with the same bare group id
        /// and the same result mapping as AcceptInvitation.
        /// </summary>
        public bool DeclineInvitation(string sessionId, string pGroupId)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"pGroupId\": " + pGroupId + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/declineInvitation", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("DeclineInvitationResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        throw new Exception("Failed to decline group invitation!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #region SetPopulationPicture

        /// <summary>
        /// Uploads a group picture as base64 and returns SetPopulationPictureResult as text, or
        /// null for a failure status. No timeout is set here, so HttpClient's default of 100
        /// seconds applies, unlike SetPicture's 240.
        /// </summary>
        public string SetPopulationPicture(string pSessionId, int pGroupId, byte[] picture)
        {
            try
            {
                var client = new HttpClient();
                string pictureBytes = Convert.ToBase64String(picture);
                // The int group id is written as a bare number, e.g. 12 gives "pGroupId":12, while
                // the picture is a quoted base64 string.
                var requestBody = "{\"pSessionId\": \"" + pSessionId + "\", \"pGroupId\":" + pGroupId + ", \"pictureBytes\": \"" + pictureBytes + "\"}";

                client.BaseAddress = new Uri(endpoint);



                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/setPicture", content).Result;
                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("SetPopulationPictureResult");
                    return returnObj;
                }

                HandleErrorCenter(hResp);
                client.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to upload team picture", ex);
            }
        }
        #endregion

        #region ToggleReceiveNotifications

        /// <summary>
        /// Posts the group id pGid bare to groups/toggleReceiveNotifications and returns whether
        /// ToggleReceiveNotificationsResult reads as True. Every failure status returns false, and
        /// exceptions are wrapped with the notification-settings message.
        /// </summary>
        public bool ToggleReceiveNotifications(string pSessionId, string pGid)
        {
            try
            {
                var client = new HttpClient();

                var requestBody = "{ \"pSessionId\" : \"" + pSessionId + "\",  \"pGid\": " + pGid + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("groups/toggleReceiveNotifications", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    string returnObj = (string)jsonObj.SelectToken("ToggleReceiveNotificationsResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);
                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Couldn't change notification settings.", ex);
            }

        }
        #endregion

        /// <summary>
        /// Produces a quoted, escaped JSON string literal with Json.NET, mapping null to an empty
        /// string first. For example, a"b becomes "a\"b" including the surrounding quotes, and null
        /// becomes "". Callers insert the result without adding their own quotes.
        /// </summary>
        private static string JsonString(string value)
        {
            return JsonConvert.ToString(value ?? string.Empty);
        }

        /// <summary>
        /// Reads the response body synchronously, parses it as a JSON object and returns the token
        /// at returnParamName, or null when there is no such property. JObject.Parse throws when
        /// the body is not a JSON object. The goal and membership methods use this in place of the
        /// inline parsing found elsewhere.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken GetReturnObjectFromResponse(HttpResponseMessage hResp, string returnParamName)
        {
            var result = hResp.Content.ReadAsStringAsync().Result;
            String sJson = (result).ToString();
            JObject jsonObj = JObject.Parse(sJson);
            JToken returnObj = jsonObj.SelectToken(returnParamName);
            return returnObj;
        }

        #region Alarm

        #region GetAlarmSetting

        /// <summary>
        /// Loads the alarm setting for one device through a GET with the session and device ids in
        /// the path. Any failure status, 403 included, returns null, so only the ErrorHandeler
        /// event distinguishes a rejected session.
        /// </summary>
        public Alarm GetAlarmSetting(string sessionId, string deviceId)
        {
            try
            {
                var client = new HttpClient();
                string uri = endpoint + "users/getAlarmSetting/" + sessionId + "/" + deviceId;
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("GetAlarmSettingResult");
                    var alarm = JsonConvert.DeserializeObject<Alarm>(returnObj.ToString());
                    return alarm;
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    return null;
                }
                else
                {
                    client.Dispose();
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get alarm setting!", ex);
            }
        }
        #endregion

        #region SaveAlarmSetting
        public bool SaveAlarmSetting(string pSessionId, Alarm alarm)
        {
            try
            {
                var client = new HttpClient();

                var serializedAlarm = JsonConvert.SerializeObject(alarm);
                // Verbatim string with doubled quotes, giving {"pSessionId" : "<id>",
                // "alarmSetting" : <alarm JSON>}; the session id is not escaped.
                var requestBody = @"{""pSessionId"" : """ + pSessionId + @""", 
					""alarmSetting"" : " + serializedAlarm + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("users/saveAlarmSetting", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    // IsSuccessStatusCode is already true inside this branch, so this returns true
                    // without reading the reply.
                    return hResp.IsSuccessStatusCode;
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                else
                {
                    client.Dispose();
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown with their message only; for a network error that is the
                // AggregateException's text.
                throw new Exception(ex.Message);
            }

        }
        #endregion

        #endregion

        #region ReplaceBand
        /// <summary>
        /// Marks active band as a overlaping band and current one as new active
        /// </summary>
        /// <param name="sessionId">User session id</param>
        /// <param name="deviceCode">Device code of active band</param>
        /// <returns>True on success, false on failure</returns>
        public bool ReplaceMyBand(string sessionId, string deviceCode)
        {
            try
            {
                var client = new HttpClient();
                // Both values are escaped through JsonString. Success is decided by status alone,
                // and every other outcome, including exceptions, returns false.
                var requestBody = "{ \"pSessionId\" : " + JsonString(sessionId) + ",  \"deviceCode\": " + JsonString(deviceCode) + " }";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");

                HttpResponseMessage hResp = client.PostAsync("users/replaceBand", content).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    HandleErrorCenter(hResp);

                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region DeleteHydration
        /// <summary>
        /// Deletes comulative hydration measurement selected by user from database.
        /// </summary>
        /// <param name="sessionId">User session id</param>
        /// <param name="measurements">Hydration measurements</param>
        /// <returns>True on success, false on failure</returns>
        public bool DeleteHydrations(string sessionId, List<Measurement> measurements)
        {
            try
            {
                var client = new HttpClient();

                var serializedMeasurements = JsonConvert.SerializeObject(measurements);

                // The selected measurements are serialized as a JSON array under listHydrations.
                var requestBody = "{ \"pSessionId\" : \"" + sessionId + "\",  \"listHydrations\": " + serializedMeasurements + "}";

                client.BaseAddress = new Uri(endpoint);
                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");

                HttpResponseMessage hResp = client.PostAsync("measurements/deleteHydration", content).Result;

                // Returns whether DeleteHydrationResult reads as True. Failure statuses return
                // false after HandleErrorCenter.
                if (hResp.IsSuccessStatusCode)
                {
                    String result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    var returnObj = (string)jsonObj.SelectToken("DeleteHydrationResult");
                    return returnObj == "True";
                }
                else
                {
                    HandleErrorCenter(hResp);

                    if (hResp.StatusCode == HttpStatusCode.Forbidden)
                    {
                        client.Dispose();
                        return false;
                    }
                    else
                    {
                        client.Dispose();
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception is replaced by this fixed message without the original attached,
                // so its cause is not passed on.
                throw new Exception("It's not possible to delete measurements");
            }
        }
        #endregion

        #region NotificationSettings

        #region SaveNotificationsSetting
        public bool SaveNotificationsSetting(string pSessionId, NotificationSetting notificationSetting)
        {
            try
            {
                var client = new HttpClient();

                var serializedAlarm = JsonConvert.SerializeObject(notificationSetting);
                // Same verbatim layout as SaveAlarmSetting, with the setting under
                // notificationSetting.
                var requestBody = @"{""pSessionId"" : """ + pSessionId + @""", 
					""notificationSetting"" : " + serializedAlarm + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpContent content = new System.Net.Http.StringContent(requestBody, Encoding.UTF8, "text/json");
                HttpResponseMessage hResp = client.PostAsync("notifications/saveNotificationSetting", content).Result;

                // True for any success status; every failure status and every exception give
                // false.
                if (hResp.IsSuccessStatusCode)
                {
                    return hResp.IsSuccessStatusCode;
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    client.Dispose();
                    return false;
                }
                else
                {
                    client.Dispose();
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }
        #endregion

        #region GetNotificationsSetting

        /// <summary>
        /// Reads the notification setting with a GET keyed by session id. The reply property is
        /// GetNotificationSettingResult, in the singular, and must match exactly. Any failure
        /// status returns null, and exceptions are wrapped with the settings message.
        /// </summary>
        public NotificationSetting GetNotificationsSetting(string sessionId)
        {

            try
            {
                var client = new HttpClient();
                string uri = endpoint + "notifications/getNotificationSetting/" + sessionId;
                HttpResponseMessage hResp = client.GetAsync(uri).Result;

                if (hResp.IsSuccessStatusCode)
                {
                    string result = hResp.Content.ReadAsStringAsync().Result;
                    String SJson = (result).ToString();
                    JObject jsonObj = JObject.Parse(SJson);
                    JToken returnObj = jsonObj.SelectToken("GetNotificationSettingResult");
                    var alarm = JsonConvert.DeserializeObject<NotificationSetting>(returnObj.ToString());
                    return alarm;
                }
                HandleErrorCenter(hResp);
                if (hResp.StatusCode == HttpStatusCode.Forbidden)
                {
                    return null;
                }
                else
                {
                    client.Dispose();
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get notifications setting!", ex);
            }

        }
        #endregion

        #endregion

    }
}
