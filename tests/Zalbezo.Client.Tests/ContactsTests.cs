using Bunit;
using Xunit;
using Zalbezo.Client.Components;

namespace Zalbezo.Client.Tests;

/// <summary>The contacts area's dialogs.</summary>
public class ContactsTests : StandInContext
{
    [Theory]
    [InlineData("Ja", (int)DlgMsg.DlgRs.dlgYes)]
    [InlineData("Nein", (int)DlgMsg.DlgRs.dlgNo)]
    public async Task DlgMsg_answers_a_yes_no_question(string btn, int expected)
    {
        int? res = null;
        var cut = Render<DlgMsg>(p => p.Add(x => x.OnDlgResult, (int? r) => res = r));
        await cut.InvokeAsync(() => cut.Instance.ShowDlg("Fotos löschen?", "weg?", DlgMsg.DlgBtn.dlgYesNo, DlgMsg.DlgImg.dlgWarn));

        cut.FindAll(".modal-footer button").Single(b => b.TextContent == btn).Click();

        Assert.Equal(expected, res);
        Assert.Empty(cut.FindAll(".modal"));
    }
}
