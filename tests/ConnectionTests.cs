/*
 * Tests ConnectionManager and LoginHelper against a Demo repository on localhost. The tests cover
 * login, a wrong password, reusing a serialized session, listing and cloning pool entries, idle
 * cleanup, validation progress and server discovery. Each test sets OBNEVIO_NO_DIALOGS, so errors
 * go to standard error instead of message boxes, and ErrorsOf captures that stream for assertions.
 * The constructor and Dispose both call CloseConnection with Guid.Empty, so no pooled session
 * carries over from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using LFSO110Lib;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;
using Xunit;

// ConnectionManager keeps one process-wide pool and cleanup timer: no two tests may use it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConnectionTests : IDisposable
{
    // The host's own factory: it adds nothing, so the library's services are used.
    internal class HostFactory : IConnectionFactory
    {
        public IRepositoryInfoProvider CreateRepositoryInformationProvider(ConnectionInfo connectionInfo) { return null; }
        public IFieldValidator CreateFieldValidator() { return null; }
        public ITrusteeInfoProvider CreateTrusteeInfoProvider(ConnectionInfo connectionInfo) { return null; }
        public IDocumentStore CreateDocumentStore(ConnectionInfo info) { return null; }
        public string ApplicationName { get { return "Connection tests"; } }
    }

    /// <summary>
    /// The value is saved so Dispose can restore it. Restoring null removes the variable again.
    /// </summary>
    readonly string noDialogs = Environment.GetEnvironmentVariable("OBNEVIO_NO_DIALOGS");

    public ConnectionTests()
    {
        Environment.SetEnvironmentVariable("OBNEVIO_NO_DIALOGS", "1");
        ConnectionManager.CloseConnection(Guid.Empty);
    }

    public void Dispose()
    {
        ConnectionManager.CloseConnection(Guid.Empty);
        Environment.SetEnvironmentVariable("OBNEVIO_NO_DIALOGS", noDialogs);
    }

    /// <summary>
    /// Swaps Console.Error for a StringWriter while the action runs and returns what was written.
    /// The finally puts the original writer back even when the action throws, and the exception
    /// still reaches the caller.
    /// </summary>
    static string ErrorsOf(Action action)
    {
        TextWriter error = Console.Error;
        var captured = new StringWriter();
        Console.SetError(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(error);
        }
        return captured.ToString();
    }

    [Fact]
    public void LoginGivesAFactoryOnTheSession()
    {
        IConnectionFactory factory = ConnectionManager.CreateConnection(new HostFactory(), "localhost", "Demo", "admin", "admin", false);

        // A successful login returns the library's ClientConnectionFactory, not the HostFactory
        // passed in.
        Assert.IsType<ClientConnectionFactory>(factory);
        // With a null ConnectionInfo, the provider reports the user and repository of the session
        // just logged in.
        using (ITrusteeInfoProvider trustees = factory.CreateTrusteeInfoProvider(null))
        {
            Assert.Equal("admin", trustees.UserName);
            Assert.Equal("Demo", trustees.RepositoryName);
        }
    }

    [Fact]
    public void AWrongPasswordReportsTheRepositoryErrorAndGivesNoFactory()
    {
        IConnectionFactory factory = null;
        string errors = ErrorsOf(() => factory = ConnectionManager.CreateConnection(new HostFactory(), "localhost", "Demo", "admin", "wrong", false));

        // A failed login gives null rather than throwing. The repository's message and code reach
        // standard error, since dialogs are off.
        Assert.Null(factory);
        Assert.Contains("Invalid user name or password. [9010]", errors);
    }

    [Fact]
    public void ASerializedSessionIsReused()
    {
        var source = new LFConnectionClass { UserName = "reader", Password = "read" };
        // The session is opened directly, and its serialized string lets CreateConnection attach
        // to it instead of logging in again.
        source.Create((LFDatabase)new LFApplicationClass().GetServerByName("localhost").GetDatabaseByName("Demo"));

        IConnectionFactory factory = ConnectionManager.CreateConnection(new HostFactory(), source.SerializedConnectionString);

        using (ITrusteeInfoProvider trustees = factory.CreateTrusteeInfoProvider(null))
        {
            Assert.Equal("reader", trustees.UserName);
        }
        source.Terminate();

        // Attaching to a running desktop client needs COM, which is not here.
        IConnectionFactory client = null;
        // No COM client is registered here, so this path gives null and writes the registration
        // error.
        string errors = ErrorsOf(() => client = ConnectionManager.RegisterClientConnection(new HostFactory()));
        Assert.Null(client);
        Assert.Contains("The client selected is not registered", errors);
    }

    [Fact]
    public void ThePoolListsClonesAndEndsSessions()
    {
        ConnectionManager.CreateConnection(new HostFactory(), "localhost", "Demo", "admin", "admin", false);
        // The test treats this string as the admin session's and checks it later with Alive.
        string admin = new Lfso92Connection().SerializedConnectionString;
        var pooled = new ConnectionInfo("localhost", "Demo", "scanner", "scan", false);
        // A fresh instance id gives this connection its own pool entry, which Clone looks up
        // below.
        pooled.SetInstanceId(Guid.NewGuid());
        var idle = new Lfso92Connection(pooled);
        ErrorsOf(idle.Open);  // scanner's password expires soon: a warning
        string scanner = idle.SerializedConnectionString;

        List<ConnectionStatusData> status = ConnectionManager.RetrieveConnectionStatus(true);
        Assert.Contains(status, s => s.User == "admin" && s.Repository == "Demo" && !s.IsTerminated);
        Assert.Contains(status, s => s.User == "scanner" && !s.IsTerminated);
        var copy = new ConnectionInfo();
        Assert.True(ConnectionManager.Clone(pooled.InstanceId, copy));
        Assert.Equal("scanner", copy.User);
        // An id that is not in the pool makes Clone return false.
        Assert.False(ConnectionManager.Clone(Guid.NewGuid(), copy));
        // A ConnectionInfo built without a password or SSL flag compares equal to one with an
        // empty password and SSL off.
        Assert.Equal(0, new ConnectionInfo("localhost", "Demo", "admin").CompareTo(new ConnectionInfo("localhost", "Demo", "admin", "", false)));

        // Released sessions are ended by the cleanup once idle; sessions in use stay.
        idle.Close();
        // Only the released scanner session is idle, so the cleanup ends it while the admin
        // session stays open.
        RunCleanup();
        Assert.False(Alive(scanner));
        Assert.True(Alive(admin));

        // Guid.Empty closes the remaining pooled sessions, the admin one included.
        ConnectionManager.CloseConnection(Guid.Empty);
        Assert.False(Alive(admin));

        var last = new Lfso92Connection(pooled);
        ErrorsOf(last.Open);
        scanner = last.SerializedConnectionString;
        // ShutDown also ends a session that was opened after the pool had been cleared.
        ConnectionManager.ShutDown();
        Assert.False(Alive(scanner));
    }

    /// <summary>
    /// A session counts as alive when a new connection can be cloned from its serialized string.
    /// The probe is terminated at once so it holds nothing, and a COMException means the session is
    /// gone.
    /// </summary>
    static bool Alive(string serializedSession)
    {
        var probe = new LFConnectionClass();
        try
        {
            probe.CloneFromSerializedConnectionString(serializedSession);
            probe.Terminate();
            return true;
        }
        catch (COMException)
        {
            return false;
        }
    }

    // One pass of the cleanup timer, as while the manager runs, with sessions idle from the moment
    // they are released.
    static void RunCleanup()
    {
        // GetField and GetMethod return null for a missing name, so renaming Timeout, isRunning or
        // ConnectionThread breaks this helper with a NullReferenceException.
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
        FieldInfo timeout = typeof(ConnectionManager).GetField("Timeout", Static);
        object saved = timeout.GetValue(null);
        typeof(ConnectionManager).GetField("isRunning", Static).SetValue(null, true);
        // A zero timeout makes every released session count as idle on this pass. The saved value
        // is put back in finally.
        timeout.SetValue(null, TimeSpan.Zero);
        try
        {
            // The null argument fills the timer's state parameter.
            typeof(ConnectionManager).GetMethod("ConnectionThread", Static).Invoke(null, new object[] { null });
        }
        finally
        {
            timeout.SetValue(null, saved);
        }
    }

    /// <summary>
    /// Its Terminate always throws, which drives the cleanup's error path.
    /// </summary>
    class UnreachableSession : IConnection
    {
        public bool IsTerminated { get { return false; } }
        public void Terminate() { throw new InvalidOperationException("The server is gone."); }
        public int ID { get { return 7; } }
    }

    [Fact]
    public void CleanupReportsWhyASessionCouldNotBeEnded()
    {
        var info = new ConnectionInfo("localhost", "Demo", "admin", "admin", false);
        info.SetInstanceId(Guid.NewGuid());
        // The factory delegate lets the pool hold this fake session instead of a real one.
        ConnectionManager.OpenConnection(info, i => new UnreachableSession());
        // Closing releases the session to the pool, which makes it a candidate for the cleanup.
        ConnectionManager.CloseConnection(info);

        string errors = ErrorsOf(RunCleanup);

        // The exception text is written to standard error, and the entry is still dropped, so
        // Clone finds nothing.
        Assert.Contains("Failed to close connection because The server is gone.", errors);
        Assert.False(ConnectionManager.Clone(info.InstanceId, new ConnectionInfo()));
    }

    [Fact]
    public void ValidationReportsProgressOrTheRepositoryError()
    {
        var progress = new List<int>();

        Assert.True(ConnectionManager.Validate(new ConnectionInfo("localhost", "Demo", "admin", "admin", false), progress.Add));
        // Progress arrives in quarter steps from 0 to 100.
        Assert.Equal(new[] { 0, 25, 50, 75, 100 }, progress);

        // With TLS set, the password goes over a secure session.
        bool secure = false;
        // The check runs at the 75 step, while the validation session is open. It looks there for
        // a secure session under the validation's application name.
        Assert.True(ConnectionManager.Validate(new ConnectionInfo("localhost", "Demo", "admin", "admin", false) { UseSSL = true },
            p => secure |= p == 75 && LfStore.Sessions.Values.Any(s => s.ApplicationName == "Obnevio Workflow Login Validation" && s.Secure)));
        Assert.True(secure);

        // A failed validation throws instead of returning false, and the exception carries the
        // repository's code and message.
        var e = Assert.Throws<LFSOException>(() => ConnectionManager.Validate(new ConnectionInfo("localhost", "Demo", "admin", "wrong", false), null));
        Assert.Equal(9010, e.ErrorCode);
        Assert.Equal("Invalid user name or password. [9010]", e.Message);
    }

    [Fact]
    public void LoginHelperFindsServersRepositoriesAndTheDirectoryService()
    {
        var helper = new LoginHelper();
        string address, realm;

        Assert.Contains("localhost", helper.GetServers());
        Assert.Equal(new[] { "Demo" }, helper.GetServerRepositories("localhost", true));
        Assert.True(helper.IsLfdsSupported("localhost", false, out address, out realm));
        Assert.Equal("localhost", address);  // without the port
        Assert.Equal("OBNEVIO", realm);

        // An unknown host gives an empty list and false, not an exception.
        Assert.Empty(helper.GetServerRepositories("nohost", false));
        Assert.False(helper.IsLfdsSupported("nohost", false, out address, out realm));
    }
}
