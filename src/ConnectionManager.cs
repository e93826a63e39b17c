/*
 * Keeps a process-wide pool of repository connections, keyed by pooling guid, each key holding a
 * list of cache items that carry a connection, its ConnectionInfo, a reference count and a delete
 * time. OpenConnection reuses a live item whose info compares equal, or logs in through the
 * caller's callback, while CloseConnection(ConnectionInfo) counts uses down and, at zero, stamps
 * the delete time. A timer started by the static constructor runs ConnectionThread to terminate
 * items idle longer than Timeout, and ShutDown runs that pass once more, closing everything.
 * cacheLock guards the guid map; each item's itemLock guards its fields.
 */
using System;
using System.Text;
using System.Timers;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using LFSO110Lib;
using Obnevio.UI;

#pragma warning disable 1591
namespace Obnevio.BatchProcessor
{
  /// <summary>
  /// The Class creates connections that are held behind the scenes
  /// and are associated with a given GUID.
  /// </summary>
  public static class ConnectionManager
  {
    /// <summary>
    /// Maps each pooling guid to its list of cache items; the Guid.Empty list is created at startup
    /// and is only ever cleared by cleanup, never removed.
    /// </summary>
    private static ComponentModel.ConnectionCache cache;
    private static System.Threading.WaitCallback connectionCleanupCallback;
    /// <summary>
    /// False only after ShutDown; the cleanup pass then closes every item whatever its delete time,
    /// and its finally block leaves the timer disabled.
    /// </summary>
    private static bool isRunning;
    /// <summary>
    /// When set, OpenConnection forces UseSSL on before each new login; RegisterClientConnection
    /// overwrites it with the client connection's Secure flag.
    /// </summary>
    private static bool createAllConnectionsAsSecure = false;
    private static System.Timers.Timer callbackTimer;

    // these fields are just for thread sync
    private static object destroyThreadLock = new object();
    /// <summary>
    /// Guards only the guid map itself (lookup, add, remove, key snapshot); the item lists it hands
    /// out are used after release, with each item's itemLock guarding that item's state.
    /// </summary>
    private static System.Threading.ReaderWriterLock cacheLock = new System.Threading.ReaderWriterLock();
    // Can be configurable. But not needed for now.
    private static TimeSpan Timeout = new TimeSpan(0, 0, 30);
        
    /// <summary>
    /// Runs once before the class is first used, so the cache exists and the cleanup timer is
    /// ticking before any connection is opened.
    /// </summary>
    static ConnectionManager()
    {
      InitializeCache();
      InitializeCleanupThread();
      isRunning = true;
    }

    /// <summary>
    ///   Tells whether secure connections should be used for all subsequent connections opened.
    /// </summary>
    public static bool AllConnectionsSecure
    {
      get { return createAllConnectionsAsSecure; }
      set { createAllConnectionsAsSecure = value; }
    }
    /// <summary>
    /// Supplied by callers of OpenConnection to log in with the given info when no pooled
    /// connection matches; the connection it returns is cached with a reference count of 1.
    /// </summary>
    internal delegate IConnection CreateConnectionCallback(ConnectionInfo info);
    /// <summary>
    ///   This function needs to be called prior to the application closing.
    /// </summary>
    public static void ShutDown()
    {
      // Cleared before the final pass so ConnectionThread closes every item, not only expired
      // ones.
      isRunning = false;
      ConnectionThread(null);
    }

    /// <summary>
    ///   Closes all connections in the cache associated with the
    ///   pooling guid.
    /// </summary>
    /// <param name="poolingId">The guid associated with all connections
    /// in the pool.</param>
    public static void CloseConnection(System.Guid poolingId)
    {
      List<ComponentModel.ConnectionCacheItem> instanceCache = null;
      if (!TryGetInstanceCache(poolingId, out instanceCache))
        return;

      // Closes each item at once, whatever its reference count, but leaves it in the list marked
      // deleted; the next timer pass then drops the guid, or just empties the list for Guid.Empty.
      for (int i = 0; i < instanceCache.Count; i++)
      {
        ComponentModel.ConnectionCacheItem item = instanceCache[i];
        lock (item.itemLock)
        {
          if (!item.IsDeleted)
          {
            CloseCacheItem(item);
          }
        }
      }
    }

    /// <summary>
    /// Clones the specified pooling identifier into the specified connection information.
    /// </summary>
    /// <param name="poolingId">Identifier of the pooling.</param>
    /// <param name="connectionInfo">The connection information.</param>
    public static bool Clone(System.Guid poolingId, ConnectionInfo connectionInfo)
    {
      List<ComponentModel.ConnectionCacheItem> instanceCache = null;
      // Copies the settings of the pool's first item, deleted or not; an unknown or empty pool
      // gives false and leaves connectionInfo untouched.
      if (TryGetInstanceCache(poolingId, out instanceCache) && instanceCache.Count > 0)
      {
        ComponentModel.ConnectionCacheItem item = instanceCache[0];
        connectionInfo.Assign(item.Info);
        return true;
      }
      return false;
    }

    /// <summary>
    ///   Retrieves all of the information currently cached from the internal cache store.
    /// </summary>
    /// <returns>List of status of all connections in the cache.</returns>
    public static List<ConnectionStatusData> RetrieveConnectionStatus()
    {
      return RetrieveConnectionStatus(false);
    }

    /// <summary>
    ///   Retrieves all of the information currently cached from the internal cache store. 
    ///   Pings the servers to determine server status. The call may be significantly 
    ///   slower as the servers are pinged.
    /// </summary>
    /// <param name="pingServer">Determines if the function should ping the underlying 
    ///   server to update the status.</param>
    /// <returns>List of status of all connections in the cache.</returns>
    public static List<ConnectionStatusData> RetrieveConnectionStatus(bool pingServer)
    {
      List<ConnectionStatusData> result = new List<ConnectionStatusData>();
      // Takes a snapshot of the keys, under the reader lock, so the loop can go on while cleanup
      // removes guids. A guid removed after the snapshot is skipped because the lookup then fails.
      cacheLock.AcquireReaderLock(-1);
      List<Guid> ids = new List<Guid>(cache.Keys);
      cacheLock.ReleaseReaderLock();
      foreach (Guid id in ids)
      {
        List<ComponentModel.ConnectionCacheItem> instanceCache = null;
        if (TryGetInstanceCache(id, out instanceCache))
        {
          for (int i = 0; i < instanceCache.Count; i++)
          {
            ComponentModel.ConnectionCacheItem cacheItem = instanceCache[i];
            ConnectionStatusData connectionData;
            connectionData = new ConnectionStatusData();
            connectionData.User = cacheItem.Info.User;
            connectionData.Repository = cacheItem.Info.Repository;
            // A null connection means CloseCacheItem has already run on the item; otherwise a live
            // item is reported as running without contacting the server unless pingServer asks the
            // connection itself.
            if (cacheItem.Connection == null)
            {
              connectionData.IsTerminated = true;
            }
            else if (pingServer)
            {
              connectionData.IsTerminated = cacheItem.Connection.IsTerminated;
            }
            else
            {
              connectionData.IsTerminated = false;
            }
            result.Add(connectionData);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Given a valid ConnectionInfo object, opens the underlying connection and
    /// returns it. If the connection has not already been cached, the accessor
    /// will attempt to create a new connection, using the CreateConnectionCallback
    /// (however, if the callback is null, then no new connection is created).
    /// </summary>
    internal static IConnection OpenConnection(
      ConnectionInfo connInfo,
      CreateConnectionCallback createCallback)
    {
      List<ComponentModel.ConnectionCacheItem> instanceCache = null;
      // The first request for a pooling guid creates its empty list here.
      if (!TryGetInstanceCache(connInfo.InstanceId, out instanceCache))
      {
        instanceCache = AddInstanceToCache(connInfo.InstanceId);
      }

      // A reusable item must be undeleted, equal under ConnectionInfo.CompareTo and still live.
      // CompareTo returns 0 as soon as the cached info is a singleton with the same InstanceId, so
      // a singleton registered under Guid.Empty serves every request with an empty InstanceId,
      // whatever its user or repository.
      for (int i = 0; i < instanceCache.Count; i++)
      {
        ComponentModel.ConnectionCacheItem item = instanceCache[i];
        lock (item.itemLock)
        {
          if (!item.IsDeleted && item.Info.CompareTo(connInfo) == 0 && !item.Connection.IsTerminated)
          {
            // Reuse cancels any pending expiry: with DeleteTime at MaxValue, UtcNow - DeleteTime
            // is negative, so the cleanup test against Timeout stays false until the count reaches
            // zero again.
            item.DeleteTime = DateTime.MaxValue;
            item.refCount++;
            return item.Connection;
          }
        }
      }

      // Without a callback the caller only wanted an already cached connection, so none is
      // created.
      if (createCallback == null)
      {
        return null;
      }
      // A subclass can veto the login through OnBeforeLogin; the base class always allows it.
      if (connInfo.BeforeLogin())
      {
        // This changes the caller's own ConnectionInfo, which is the same object stored in the new
        // cache item.
        if (createAllConnectionsAsSecure)
        {
          connInfo.UseSSL = true;
        }
        IConnection conn = createCallback(connInfo);
        // The new item starts at a reference count of 1, matching the one CloseConnection the
        // caller owes.
        AddConnectionToCache(instanceCache, conn, connInfo, false);
        return conn;
      }
      return null;
    }

    /// <summary>
    /// Wraps a connection in a fresh item with its own lock, a count of 1 and no expiry; when no
    /// list is passed it finds or creates the list for info.InstanceId. The info object is stored
    /// by reference.
    /// </summary>
    private static void AddConnectionToCache(List<ComponentModel.ConnectionCacheItem> cache, IConnection conn, ConnectionInfo info, bool leaveOpen)
    {
      ComponentModel.ConnectionCacheItem item = new ComponentModel.ConnectionCacheItem();
      item.Connection = conn;
      item.DeleteTime = DateTime.MaxValue;
      item.Info = info;
      item.IsDeleted = false;
      item.itemLock = new object();
      item.refCount = 1;
      item.LeaveOpen = leaveOpen;

      if (cache == null && !TryGetInstanceCache(info.InstanceId, out cache))
      {
        cache = AddInstanceToCache(info.InstanceId);
      }
      cache.Add(item);
    }

    /// <summary>
    /// Releases one use of every matching item; at zero it only stamps DeleteTime, so the
    /// connection stays open and reusable for up to Timeout. For example, two opens raise refCount
    /// to 2, two closes bring it to 0 at time T, and the first timer pass after T plus 30 seconds
    /// terminates it unless another open resets DeleteTime first.
    /// </summary>
    internal static void CloseConnection(ConnectionInfo cs)
    {
      List<ComponentModel.ConnectionCacheItem> instanceCache = null;
      if (!TryGetInstanceCache(cs.InstanceId, out instanceCache))
      {
        return;
      }

      for (int i = 0; i < instanceCache.Count; i++)
      {
        ComponentModel.ConnectionCacheItem item = instanceCache[i];
        lock (item.itemLock)
        {
          if (!item.IsDeleted && item.Info.CompareTo(cs) == 0)
          {
            item.refCount--;
            if (item.refCount == 0)
            {
              item.DeleteTime = DateTime.UtcNow;
            }
          }
        }
      }
    }

    internal static IConnection GetConnection(ConnectionInfo cs, CreateConnectionCallback createCallback)
    {
      return OpenConnection(cs, createCallback);
    }

    /// <summary>
    /// Marks the item deleted, terminates the connection if still live, then drops the reference so
    /// status queries report it as terminated. Both callers hold item.itemLock.
    /// </summary>
    private static void CloseCacheItem(ComponentModel.ConnectionCacheItem cacheItem)
    {
      cacheItem.IsDeleted = true;
      cacheItem.refCount = 0;
      if (cacheItem.Connection != null && !cacheItem.Connection.IsTerminated)
      {
        cacheItem.Connection.Terminate();
      }
      cacheItem.Connection = null;
    }

    /// <summary>
    /// Seeds an empty list under Guid.Empty, the key every singleton connection from
    /// CreateConnection and RegisterClientConnection is stored under.
    /// </summary>
    private static void InitializeCache()
    {
      cache = new ComponentModel.ConnectionCache();
      cache.Add(System.Guid.Empty, new List<ComponentModel.ConnectionCacheItem>());
    }

    /// <summary>
    /// Holds the reader lock only for the lookup; a key that is present with a null list also
    /// counts as not found.
    /// </summary>
    private static bool TryGetInstanceCache(Guid guid, out List<ComponentModel.ConnectionCacheItem> instanceCache)
    {
      instanceCache = null;
      try
      {
        cacheLock.AcquireReaderLock(-1);
        if (!cache.ContainsKey(guid))
        {
          return false;
        }
        instanceCache = cache[guid];
        return instanceCache != null;
      }
      catch (KeyNotFoundException)
      {
        return false;
      }
      finally
      {
        if (cacheLock.IsReaderLockHeld)
        {
          cacheLock.ReleaseReaderLock();
        }
      }
    }

    private static bool TryRemoveInstanceCache(Guid id)
    {
      try
      {
        cacheLock.AcquireWriterLock(-1);
        return cache.Remove(id);
      }
      finally
      {
        if (cacheLock.IsWriterLockHeld)
        {
          cacheLock.ReleaseWriterLock();
        }
      }
    }

    /// <summary>
    /// The list is built before the writer lock is taken, so the lock covers only the insert.
    /// </summary>
    private static List<ComponentModel.ConnectionCacheItem> AddInstanceToCache(Guid guid)
    {
      List<ComponentModel.ConnectionCacheItem> instanceCache = new List<ComponentModel.ConnectionCacheItem>();
      try
      {
        cacheLock.AcquireWriterLock(-1);
        cache.Add(guid, instanceCache);
      }
      finally
      {
        if (cacheLock.IsWriterLockHeld)
        {
          cacheLock.ReleaseWriterLock();
        }
      }
      return instanceCache;
    }

    /// <summary>
    /// Fires every 15000 milliseconds, so with the 30-second Timeout an idle item is closed at most
    /// about one interval after its Timeout has passed.
    /// </summary>
    private static void InitializeCleanupThread()
    {
      connectionCleanupCallback = new System.Threading.WaitCallback(ConnectionThread);

      callbackTimer = new System.Timers.Timer();
      callbackTimer.Interval = 15000;
      callbackTimer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
      callbackTimer.Start();
    }

    private static void _Timer_Elapsed(System.Object sender, System.Timers.ElapsedEventArgs e)
    {
      ConnectionThread(null);
    }

    private static void ConnectionThread(object obj)
    {
      // The timer is disabled for the whole pass so ticks cannot overlap; the finally turns it
      // back on only while isRunning.
      callbackTimer.Enabled = false;
      try
      {
        // Also serializes the ShutDown pass against a timer pass already in progress.
        lock (destroyThreadLock)
        {
          cacheLock.AcquireReaderLock(-1);
          // A snapshot of the keys lets guids be removed during the loop without holding the
          // reader lock throughout.
          List<Guid> cacheIds = new List<Guid>(cache.Keys);
          cacheLock.ReleaseReaderLock();

          for (int i = 0; i < cacheIds.Count; i++)
          {
            List<ComponentModel.ConnectionCacheItem> instanceCache = null;
            if (TryGetInstanceCache(cacheIds[i], out instanceCache))
            {
              // The count is taken once; items added during the pass wait for the next one.
              int j = instanceCache.Count;
              bool removable = true;
              for (int k = 0; k < j; k++)
              {
                ComponentModel.ConnectionCacheItem item = instanceCache[k];
                if (!item.IsDeleted)
                {
                  lock (item.itemLock)
                  {
                    // Items in use have DeleteTime at MaxValue and survive; an item released at
                    // time T is closed by the first pass after T plus 30 seconds. During shutdown
                    // every live item is closed.
                    if (DateTime.UtcNow - item.DeleteTime > Timeout || !isRunning)
                    {
                      try
                      {
                        CloseCacheItem(item);
                      }
                      catch (Exception ex)
                      {
                        if (item.Connection.ID != 0)
                        {
                          Obnevio.Project.BaseProject.ShowErrorMessage(ER.NewException(204, ex, ex.Message));
                        }
                      }
                      item.IsDeleted = true;
                    }
                  }
                }
                if (!item.IsDeleted)
                {
                  // if we have an active item, we don't want to remove the whole
                  // cache id link.
                  removable = false;
                }

              }
              // A guid whose items are all deleted is dropped from the map, except Guid.Empty,
              // whose list is emptied and kept.
              if (removable && cacheIds[i] != Guid.Empty)
              {
                TryRemoveInstanceCache(cacheIds[i]);
              }
              else if (removable)
              {
                instanceCache.Clear();
              }
            }
          }
        }
      }
      finally
      {
        callbackTimer.Enabled = isRunning;
      }
    }

    /// <summary>
    ///   Logs in with the given information on a session of its own and ends it again; the
    ///   callback gets 0, 25, 50, 75 and 100. A failed login throws (LFSOException for the
    ///   repository's errors).
    /// </summary>
    internal static bool Validate(ConnectionInfo info, ComponentModel.LFSO92.Lfso92Connection.ValidationCallback callback)
    {
      return new ComponentModel.LFSO92.Lfso92Connection().Validate(info, callback);
    }

    /// <summary>
    /// Makes at most two passes: i is 0 on the first and 1 on the second, and the loop ends when
    /// i++ &lt; 1 fails. Success returns at once; after a failure the second pass tries again, with
    /// the login dialog when showLogin is set.
    /// </summary>
    [CLSCompliant(false)]
    public static ComponentModel.IConnectionFactory CreateConnection(Obnevio.BatchProcessor.ComponentModel.IConnectionFactory applicationFactory, String server, String repository, String user, String password, bool beSecure, bool useCloud = false, string customerId = null, bool useLfds = false, bool showLogin = false)
    {
      int i = 0;
      do
      {
        try
        {
          ConnectionInfo info = new ConnectionInfo(server, repository, user, password, false);
          info.IsCloud = useCloud;
          info.UseLFDS = useLfds;
          info.UseSSL = beSecure;
          info.CustomerId = customerId;

          // & binds tighter than ||, so this reads (second pass and showLogin) or LFDS or cloud:
          // LFDS and cloud logins show the dialog even on the first pass.
          if (i > 0 & showLogin || useLfds || useCloud)
          {
            ConnectionInfo info2 = null;
            if (!LoginHelper.ShowLoginDialog(info, out info2))
            {
              return null; // user chose cancel
            }

            info = info2;
          }

          // Registered as a singleton under Guid.Empty, so OpenConnection hands it to every
          // request with an empty InstanceId; its starting count of 1 has no matching release, so
          // while opens and closes pair up it never reaches zero and never expires.
          if (info != null)
          {
            info.SetInstanceId(Guid.Empty);
            info.SingletonConnection = true;
            info.AppName = applicationFactory.ApplicationName;
            ComponentModel.LFSO92.Lfso92Connection conn = new ComponentModel.LFSO92.Lfso92Connection(info);
            conn.Open();
            AddConnectionToCache(null, conn, info, true);
            return new ComponentModel.LFSO92.ClientConnectionFactory(applicationFactory);
          }
        }
        catch (Exception ex)
        {
          // With showLogin set, error code 9013 is passed over silently so the second pass can ask
          // for credentials; any other error is shown and the second pass still runs.
          if (showLogin && ex is LFSOException && ((LFSOException)ex).ErrorCode == 9013)
          {
            // try to show login dialog instead
          }
          else
          {
            Obnevio.Project.BaseProject.ShowErrorMessage(ex);
          }
        }
      }
      while (i++ < 1);

      return null;
    }

    /// <summary>
    /// Takes server, repository, user and flags from the connection rebuilt from the serialized
    /// string instead of parsing the string, then registers it like the other singleton
    /// connections.
    /// </summary>
    [CLSCompliant(false)]
    public static ComponentModel.IConnectionFactory CreateConnection(Obnevio.BatchProcessor.ComponentModel.IConnectionFactory applicationFactory, String serializedConnectionString)
    {
      ConnectionInfo csData = new ConnectionInfo();

      ComponentModel.LFSO92.Lfso92Connection conn = new ComponentModel.LFSO92.Lfso92Connection();
      conn.CloneFromSerializedConnectionString(serializedConnectionString);
      csData.SetInstanceId(Guid.Empty);
      csData.SingletonConnection = true;
      csData.Server = ((LFSO110Lib.ILFServer)conn.Repository.Server).Name;
      csData.Repository = conn.Repository.Name;
      csData.UseSSL = conn.Secure;
      csData.User = conn.UserName;
      csData.Shared = conn.Shared;
      AddConnectionToCache(null, conn, csData, true);
      return new ComponentModel.LFSO92.ClientConnectionFactory(applicationFactory);
    }

    /// <summary>
    /// Attaches to a running client through COM: the ProgID gives the type, GetActiveObject the
    /// running instance, and a late-bound call to the member named by SR.Client_GetEngineConnection
    /// returns the connection to clone.
    /// </summary>
    [CLSCompliant(false)]
    public static ComponentModel.IConnectionFactory RegisterClientConnection(Obnevio.BatchProcessor.ComponentModel.IConnectionFactory applicationFactory)
    {
      Type clientType = null;
      object client = null;
      LFSO110Lib.ILFDatabase database = null;
      object clientObj = null;
      LFConnection lfConnection = new LFConnection();

      try
      {
        clientType = Type.GetTypeFromProgID(SR.ClientProgId);
        client = System.Runtime.InteropServices.Marshal.GetActiveObject(SR.ClientProgId);
        clientObj = clientType.InvokeMember(SR.Client_GetEngineConnection, System.Reflection.BindingFlags.InvokeMethod, null, client, new object[] { });

        if (clientObj == null)
        {
          StringBuilder text = new StringBuilder();
          text.AppendLine(Properties.Resources.FailedClientConnection);
          RtlMessageBox.Show(null, text.ToString(), Obnevio.BatchProcessor.Properties.Resources.ConnectionFailure, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
          return null;
        }

        lfConnection.ApplicationName = applicationFactory.ApplicationName;
        lfConnection.CloneFromSerializedConnection(clientObj);

        // Assign database
        database = lfConnection.Database;

        ConnectionInfo csData = new ConnectionInfo(((LFSO110Lib.ILFServer)database.Server).Name, database.Name, lfConnection.UserName);
        csData.SetInstanceId(Guid.Empty);
        csData.SingletonConnection = true;
        csData.UseSSL = lfConnection.Secure;

        // Set this to the connection secure option
        ConnectionManager.createAllConnectionsAsSecure = lfConnection.Secure;

        csData.AppName = applicationFactory.ApplicationName;
        ComponentModel.LFSO92.Lfso92Connection conn = new ComponentModel.LFSO92.Lfso92Connection(csData, lfConnection);
        AddConnectionToCache(null, conn, csData, true);
        return new ComponentModel.LFSO92.ClientConnectionFactory(applicationFactory);
      }
      catch (Exception ex)
      {
        Obnevio.Project.BaseProject.ShowErrorMessage(ex);
        // The locals show how far the attempt got, and the message box picks its text from them.
        RegisterClientConnectionExceptionBox(ex, clientType, client, database != null);
      }
      return null;
    }

    /// <summary>
    /// Picks the most specific message: a null type means the ProgID lookup failed, a null client
    /// means no running instance was obtained, and a missing database means cloning never finished;
    /// otherwise the exception's own text is shown.
    /// </summary>
    internal static void RegisterClientConnectionExceptionBox(Exception error, Type clientType, object client, bool hasDatabase)
    {
      string message = string.Empty;
      if (clientType == null)
      {
        message = Obnevio.BatchProcessor.Errors.ClientNotRegistered;
      }
      else if (client == null)
      {
        message = Obnevio.BatchProcessor.Errors.ClientNotRunning;
      }
      else if (!hasDatabase)
      {
        message = Obnevio.BatchProcessor.Properties.Resources.FailedClientConnection;
      }
      else
      {
        message = error.Message;
      }
      RtlMessageBox.Show(null, message, Obnevio.BatchProcessor.Properties.Resources.ConnectionFailure, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
    }

    [CLSCompliant(false)]
    public static ComponentModel.IFieldFactory CreateDefaultVersionFieldFactory()
    {
      return new ComponentModel.LFSO92.Lfso90FieldFactory();
    }
  }
}
