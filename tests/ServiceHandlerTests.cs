/*
 * Tests ServiceHandler's HTTP layer against a loopback HttpListener, without the real backend.
 * xUnit builds a new instance for each test, so each test gets its own listener on a free port,
 * its own DALVETIA_ENDPOINT and its own handler. A test sets status and reply before it calls the
 * handler. The background Serve loop answers with them and records the method, path and body,
 * which the test then checks. Dispose closes the listener, which ends the Serve loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalriVel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs ServiceHandler against a loopback HttpListener that answers every request with one
    /// canned status and body, and records the last request.
    /// </summary>
    
    public class ServiceHandlerTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly ServiceHandler handler;
        /// <summary>
        /// Read by Serve for each response; a test sets it before the call, and 200 with "{}" holds
        /// otherwise.
        /// </summary>
        int status = 200;
        string reply = "{}";
        /// <summary>
        /// Written by the Serve thread before it sends the response, so they are set when the
        /// handler call returns.
        /// </summary>
        string method, path, body;

        public ServiceHandlerTests()
        {
            // Binding to port 0 lets the system choose a free port; the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var endpoint = "http://127.0.0.1:" + port + "/Backend.svc/secure/";
            listener.Prefixes.Add(endpoint);
            listener.Start();
            // A background thread does not keep the test process alive if Serve is still blocked
            // waiting.
            new Thread(Serve) { IsBackground = true }.Start();
            // Set before the ServiceHandler below is created, pointing it at this listener's
            // prefix.
            Environment.SetEnvironmentVariable("DALVETIA_ENDPOINT", endpoint);
            handler = new ServiceHandler();
        }

        void Serve()
        {
            try
            {
                while (listener.IsListening)
                {
                    // Blocks until a request arrives; closing the listener makes it throw, and the
                    // catches below end the loop quietly.
                    var ctx = listener.GetContext();
                    method = ctx.Request.HttpMethod;
                    path = ctx.Request.Url.AbsolutePath;
                    // The whole body is read before the response goes out, so the test sees the
                    // complete JSON it sent.
                    body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void Login_PostsWrappedLoginData_AndReadsV2Result()
        {
            // The fields the test checks sit inside a UserLoginV2Result wrapper object.
            reply = "{\"UserLoginV2Result\":{\"IsSucessWithTempPassword\":true,"
                + "\"Session\":{\"SessionId\":\"s-1\",\"UserId\":5},\"User\":{\"Email\":\"a@b.c\"}}}";

            var result = handler.Login(new Login { Email = "a@b.c", OtherTruth = "pw" });

            Assert.Equal("POST", method);
            Assert.Equal("/Backend.svc/secure/V2/Login", path);
            // The login is sent wrapped under pLoginData, with OtherTruth carried as its own
            // field.
            var sent = JObject.Parse(body)["pLoginData"];
            Assert.Equal("a@b.c", (string)sent["Email"]);
            Assert.Equal("pw", (string)sent["OtherTruth"]);
            Assert.True(result.IsSucessWithTempPassword);
            Assert.Equal("s-1", result.Session.SessionId);
            Assert.Equal(5, result.Session.UserId);
            Assert.Equal("a@b.c", result.User.Email);
            // The static flag must be cleared again once the login has finished.
            Assert.False(ServiceHandler.isLoggingIn);
        }

        [Fact]
        public void Login_Failure_CarriesKnownServerMessage_WithoutErrorEvent()
        {
            int raised = 0;
            handler.ErrorHandeler += (s, e) => raised++;
            status = 403;
            // The reply body is a JSON string, and its text becomes the exception message.
            reply = "\"Specified email not registered\"";

            var ex = Assert.Throws<Exception>(() => handler.Login(new Login { Email = "x@y.z" }));

            Assert.Equal("Specified email not registered", ex.Message);
            Assert.Equal(0, raised);
            Assert.False(ServiceHandler.isLoggingIn);
        }

        [Fact]
        public void Forbidden_OnSessionCall_RaisesErrorHandeler_AndReturnsFalse()
        {
            int raised = 0;
            object sender = "unset";
            handler.ErrorHandeler += (s, e) => { raised++; sender = s; };
            status = 403;

            // For calls with a session, a 403 raises ErrorHandeler with a null sender and the
            // method returns false instead of throwing.
            Assert.False(handler.AddFriend("s-1", "u-2"));

            Assert.Equal(1, raised);
            Assert.Null(sender);
            Assert.Equal("/Backend.svc/secure/friends/add", path);
            var sent = JObject.Parse(body);
            Assert.Equal("s-1", (string)sent["pSessionId"]);
            Assert.Equal("u-2", (string)sent["pUserId"]);
        }

        [Fact]
        public void OtherFailure_OnSessionCall_ThrowsWithoutErrorEvent()
        {
            int raised = 0;
            handler.ErrorHandeler += (s, e) => raised++;
            status = 500;

            // A 500 throws an exception with the call's own fixed text, not the reply body.
            var ex = Assert.Throws<Exception>(() => handler.AddFriend("s-1", "u-2"));

            Assert.Equal("Failed to send friend request!", ex.Message);
            Assert.Equal(0, raised);
        }

        /// <summary>
        /// Only the JSON literal true or the string "True" count as true; the lower-case string
        /// "true" does not.
        /// </summary>
        [Theory]
        [InlineData("true", true)]
        [InlineData("\"True\"", true)]
        [InlineData("\"true\"", false)]
        [InlineData("false", false)]
        public void DeleteUser_IsTrueOnlyForTrueText(string result, bool expected)
        {
            reply = "{\"DeleteUserResult\":" + result + "}";

            Assert.Equal(expected, handler.DeleteUser("s-9"));
            Assert.Equal("/Backend.svc/secure/Users/delete", path);
            Assert.Equal("s-9", (string)JObject.Parse(body)["pSessionId"]);
        }
    }
}
