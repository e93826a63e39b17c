/*
 * Tests saving connection profiles to a per-user file and reading them back, inside a profile
 * folder redirected to a temporary directory. ProfileFolder is the collection fixture: xUnit
 * builds one for the Screens collection before its first test and disposes it after the last,
 * which restores XDG_CONFIG_HOME and deletes the folder. ProfileTests receives that fixture
 * through its constructor to find the saved file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obnevio.BatchProcessor;
using Xunit;

// Points the per-user profile folder (Mono: XDG_CONFIG_HOME) at a temp folder while the collection runs.
public class ProfileFolder : IDisposable
{
    /// <summary>
    /// A random name, so a folder left over from an earlier run is never reused.
    /// </summary>
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "obnevio-profiles-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Saved before the constructor changes it, so Dispose can put back even a null value.
    /// </summary>
    readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public ProfileFolder()
    {
        // Mono keeps the key store folder of its first use for the whole process: use it before the
        // profile folder moves, so the keys stay in the user's folder for the tests that follow.
        ProtectedData.Protect(new byte[1], null, DataProtectionScope.CurrentUser);
        Directory.CreateDirectory(Path);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        Directory.Delete(Path, true);
    }
}

/// <summary>
/// DisableParallelization keeps the tests in this collection from running alongside others, since
/// they change environment variables and other process-wide settings.
/// </summary>
[CollectionDefinition("Screens", DisableParallelization = true)]
public class ScreensCollection : ICollectionFixture<ProfileFolder>
{
}

[Collection("Screens")]
public class ProfileTests
{
    readonly ProfileFolder folder;

    public ProfileTests(ProfileFolder folder)
    {
        this.folder = folder;
    }

    [Fact]
    public void ProfilesAreSavedWithEncryptedPasswordsAndReadBack()
    {
        string file = folder.Path + SR.CPFolderPath + SR.CPFilename;
        // Profile names carry the user name and __@ in front of the simple name, so
        // SimpleProfileName later reads back as Main.
        string name = Environment.UserName + "__@Main";
        var manager = new ConnectionProfileManager();
        // The name is free before it is added and taken after, when ValidateUserName reports
        // false.
        Assert.True(manager.ValidateUserName(name));
        manager.AddUserProfile(new ConnectionProfile(name, "localhost", "Demo", "scanner", "S3cret!", false) { UseSSL = true, RequireLogin = true });
        manager.AddUserProfile(new ConnectionProfile(Environment.UserName + "__@Old", "localhost", "Demo"));
        Assert.False(manager.ValidateUserName(name));
        string system = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + SR.CPFolderPath + SR.CPFilename;
        // The system file's time is first set to an old value, so any write by Save would show as
        // a newer time; for a missing file GetLastWriteTimeUtc returns a fixed value, so the check
        // still holds.
        if (File.Exists(system))
            File.SetLastWriteTimeUtc(system, new DateTime(2000, 1, 1));
        DateTime systemWritten = File.GetLastWriteTimeUtc(system);
        manager.Save();
        // The plain password must not appear in the saved text.
        Assert.DoesNotContain("S3cret!", File.ReadAllText(file));
        Assert.Equal(systemWritten, File.GetLastWriteTimeUtc(system));   // no system profile changed

        var reloaded = new ConnectionProfileManager();
        // A new manager reads the saved file, and the password comes back decrypted.
        ConnectionProfile main = reloaded.FindProfile(name);
        Assert.Equal(new[] { "localhost", "Demo", "scanner", "S3cret!", "Main" }, new[] { main.Server, main.Repository, main.User, main.Password, main.SimpleProfileName });
        Assert.True(main.UseSSL && main.RequireLogin && !main.WindowsAuthentication);
        // The profile made with the three-argument constructor reads back with
        // WindowsAuthentication set.
        Assert.True(reloaded.FindProfile(Environment.UserName + "__@Old").WindowsAuthentication);

        main.Repository = "Other";
        reloaded.UpdateUserProfile(main);
        reloaded.RemoveUserProfile(new ConnectionProfile(Environment.UserName + "__@Old"));
        reloaded.Save();
        var third = new ConnectionProfileManager();
        // The removed profile is gone, and the updated repository name is kept.
        Assert.Null(third.FindProfile(Environment.UserName + "__@Old"));
        Assert.Equal("Other", third.FindProfile(name).Repository);

        var copy = new ConnectionProfile();
        // An in-memory round trip through ToXML and FromXML keeps the password readable.
        copy.FromXML(main.ToXML());
        Assert.True(main.Equals(copy));
        Assert.Equal("S3cret!", copy.Password);
        ConnectionInfo info = copy.ToConnectionInfo("App");
        Assert.Equal(new[] { "localhost", "Other", "scanner", "S3cret!" }, new[] { info.Server, info.Repository, info.User, info.Password });
        Assert.True(info.UseSSL);
    }
}
