/*
 * Checks how error codes turn into message text: the lookup tables, LFSOException built from a
 * COMException's HRESULT, and the StorageException message for a missing folder.
 */
using System.Runtime.InteropServices;
using Obnevio;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Xunit;

public class MessagesTests
{
    /// <summary>
    /// A code is added to one of these bases to build the HRESULT. unchecked is needed because both
    /// values exceed int.MaxValue.
    /// </summary>
    const int FacilityLfso = unchecked((int)0x80040000);
    const int FacilityCr = unchecked((int)0xC0040000);

    [Fact]
    public void ErrorCodesGiveTheirMessages()
    {
        Assert.Equal("Entry not found.", CrError.GetErrorString(CrErrorEnum.LFCR_E_ENTRY_NOT_FOUND));
        Assert.Equal("Records does not exist.", LfError.GetErrorString((int)LfErrorEnum.ERR_RECORDS_NOTEXIST));

        var fromServer = new LFSOException(new COMException("", FacilityCr + 9001));
        Assert.Equal(9001, fromServer.ErrorCode);
        // ErrorCode gives back the 9001 added to the base, and the message is the table text with
        // that code in brackets.
        Assert.Equal("Entry not found. [9001]", fromServer.Message);

        var folder = StorageException.CreateError(StorageException.ErrorType.ValidateFolderFailed, @"\Inbox\Scans");
        Assert.Equal(StorageException.ErrorType.ValidateFolderFailed, folder.Error);
        Assert.Equal(@"The folder '\Inbox\Scans' does not exist in the repository. Type: 1 LS Code: C - 0214", folder.Message);
    }

    [Fact]
    public void UnknownCodesGiveNoText()
    {
        // Codes missing from a table give an empty string, not null or an exception.
        Assert.Equal("", LfError.GetErrorString(12345));
        Assert.Equal("", CrError.GetErrorString(1));
    }

    [Theory]
    [InlineData(7999, "Locked.", 7999, "Locked. [7999]")]         // repository text wins over the local one
    [InlineData(800, "Session ended.", 800, "Session ended.")]     // LFSO range: the COM text as it is
    public void LfsoCodesKeepTheServerText(int code, string text, int expectedCode, string expectedMessage)
    {
        // Here the COMException carries its own text. That text is kept, and the two cases differ
        // only in whether the bracketed code is appended.
        var e = new LFSOException(new COMException(text, FacilityLfso + code));
        Assert.Equal(expectedCode, e.ErrorCode);
        Assert.Equal(expectedMessage, e.Message);
    }
}
