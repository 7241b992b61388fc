/*
 * Journey tests for surveys, audits, expenses and messages, driven by text commands through
 * PhoneSession. Each test checks the rendered screen lines and then the records that
 * session.Listed returns after a "wait". Most start from ClockedInAtRiverside: registered, logged
 * in with PIN 2222 and clocked in at a site. One test writes a changed copy of the sample data to
 * start a session without expense types. Another checks the local database through DbLogic.
 * Sessions are disposed by each test's using declaration.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PellaTra.Tests
{
  public class SurveyAuditExpenseMessageTests
  {
    /// <summary>
    /// Scans a site code made of an id and a name joined by a pipe, picks the first schedule entry
    /// and confirms. The caller owns the returned session and must dispose it.
    /// </summary>
    static PhoneSession ClockedInAtRiverside()
    {
      var session = new PhoneSession();
      session.Register();
      session.LogIn(2222);
      session.Run("tap btnAction", "scan db27cb10-b350-4524-8684-8b260a347990|Riverside Office", "wait",
        "tap TransSchedule_LstSummary 0", "tap TransSchedule_BtnNext", "tap frame_layout_ok", "wait");
      return session;
    }

    [Fact]
    public void J20_a_survey_follows_its_path_checks_each_control_and_sends_answers_and_photo()
    {
      using var session = ClockedInAtRiverside();
      Assert.Contains("pages: *Item 1 |", session.Run("page 6", "tap lstSurveys 0", "page 1", "tap btn_back"));
      session.Run("back", "page 6", "tap lstSurveys 1", "check rYes", "tap btn_next", "check rScore2", "tap btn_next");
      // A score of 51 leaves Next disabled while 14 enables it.
      Assert.Contains("#btn_next \"Next\" (disabled)", session.Run("type txtScore 51"));
      session.Run("type txtScore 14", "tap btn_next", "check rRed");
      // Choosing Red keeps Next disabled until text is typed; the stored answer later reads
      // "RED|Fence down".
      Assert.Contains("(disabled)", session.Run("screen").Split('\n').Single(l => l.Contains("btn_next")));
      session.Run("type txtResponse Fence down", "tap btn_next", "check chkSelected 1", "check chkSelected 2");
      // Checking a third box disables Next. Checking it again re-enables it, and the two kept
      // choices are stored joined by a tilde.
      Assert.Contains("#btn_next \"Next\" (disabled)", session.Run("check chkSelected 3"));
      session.Run("check chkSelected 3", "tap btn_next");
      // The photo item keeps Next disabled until a photo exists. The first shot is discarded and
      // the second saved, so exactly one photo record is expected.
      Assert.Contains("#btn_next \"Next\" (disabled)", session.Screen);
      session.Run("tap btnManagePhotos", "tap btnPhotoTake 0", "photo", "tap BtnSnap", "tap btn_discard",
        "photo", "tap BtnSnap", "tap btn_save", "tap btnSurveyPhotosDone", "tap btn_next");
      Assert.Contains("#btn_next \"Finish\"", session.Run("type txtResponse Gate light flickers"));
      Assert.Contains("Survey \"Night patrol\" completed", session.Run("tap btn_next"));
      session.Run("wait");
      var answers = session.Listed("surveyitemresponse");
      Assert.Equal(new[] { "1", "1", "14", "RED|Fence down", "Broken fence~Litter", "", "Gate light flickers" }, answers.Select(a => (string)a["score"]));
      var photo = session.Listed("photo").Single();
      // The photo item stores an empty score, and the photo links to that response's id. Link type
      // 0 marks a survey photo; audits use 1.
      Assert.Equal((long)answers[5]["id"], (long)photo["linkid"]);
      Assert.Equal(0, (int)photo["linktype"]);
    }

    [Fact]
    public void J21_an_audit_finishes_only_when_mandatory_items_are_done_and_reaches_the_server()
    {
      using var session = ClockedInAtRiverside();
      session.Run("page 7", "tap lstAudits 0", "check chkExpandAll",
        "tap lstResponses 1", "type txtResponse Sam Lee", "tap btnSurveyAreaDone",
        "tap lstResponses 1", "check rdGreen", "tap btnSurveyAreaDone",
        "tap lstResponses 1", "check rdRed", "type txtResponse No paper", "tap btnSurveyAreaDone",
        "tap lstResponses 6", "sign signature_view", "tap btnSurveyAreaDone",
        "tap lstResponses 6", "tap btnPhoto", "photo", "tap BtnSnap", "tap btn_save", "tap btnSurveyAreaDone",
        "tap lstResponses 10", "check rdScore3", "tap btnSurveyAreaDone",
        "tap lstResponses 10", "check yes_checked_textView", "tap btnSurveyAreaDone", "tap lstResponses 10");
      // Clearing the kitchen item from a long-press on the filtered list leaves it unanswered, so
      // Finish stays disabled.
      Assert.Contains("#btnFinish \"Finish\" (disabled)", session.Run("check rdScore1", "tap btnSurveyAreaDone", "type srhSearch kitchen", "long lstResponses 1", "menu Clear"));
      Assert.Contains("[1] Kitchen condition | [ ]", session.Screen);
      session.Run("tap lstResponses 1", "check rdAmber", "tap btnSurveyAreaDone");
      // Answering that item Amber re-enables Finish.
      Assert.DoesNotContain("(disabled)", session.Screen.Split('\n').Single(l => l.Contains("btnFinish")));
      // Opening the photo item and tapping Done without changes keeps it marked done.
      Assert.Contains("[3] Photo of the kitchen | [x]", session.Run("tap lstResponses 3", "tap btnSurveyAreaDone"));
      session.Run("tap btnFinish", "wait");
      Assert.Single(session.Listed("auditresponse"));
      var items = session.Listed("auditresponseitem");
      // Nine response items are expected. Amber with no text is stored as "AMBER|", item 417 as
      // "0", and item 416 carries image data.
      Assert.Equal(9, items.Count);
      Assert.Equal("AMBER|", (string)items.Single(i => (int)i["audititemid"] == 413)["response"]);
      Assert.Equal("0", (string)items.Single(i => (int)i["audititemid"] == 417)["response"]);
      Assert.NotNull((string)items.Single(i => (int)i["audititemid"] == 416)["imagedata"]);
      Assert.Equal(1, (int)session.Listed("photo").Single()["linktype"]);
    }

    [Fact]
    public void J22_expenses_are_checked_saved_submitted_edited_and_deleted()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(2222);
      // A zero amount is refused, and so is a typed site name that matches nothing. The site must
      // be picked from the autocomplete list.
      session.Run("page 4", "menu New expense", "type editTextAmount 0", "tap buttonSave");
      Assert.Contains("error=\"The amount must be more than zero\"", session.Screen);
      Assert.Contains("error=\"Select a valid site\"", session.Run("type editTextAmount 12.50", "type autoCompleteTextSite Nowhere Yard", "tap buttonSave"));
      session.Run("type autoCompleteTextSite North", "select autoCompleteTextSite 0", "select spinnerExpenseType 2", "tap buttonSave",
        "menu New expense", "select spinnerExpenseType 1", "type editTextAmount 8.20", "tap buttonSubmit", "wait",
        "menu New expense", "type editTextAmount 40", "tap buttonSave", "wait");
      // The summary groups entries under Logged and Submitted headers, with the saved 12.50
      // parking entry under Logged.
      Assert.Matches(@"\[0\] Logged\s+\[1\] Parking[^\n]*12.50[^\n]*\s+\[2\] Fuel[^\n]*\s+\[3\] Submitted\s+\[4\] Meals", session.Screen);
      // The parking entry is edited to 14.00 and submitted, and then the entry at index 1 is
      // deleted with Yes.
      session.Run("tap lstSummary 1", "type editTxtAmount 14.00", "tap btnSubmit", "wait", "long lstSummary 1", "dialog Yes", "wait");
      Assert.Matches(@"\(3 items\)\s+\[0\] Submitted\s+\[1\] Parking[^\n]*14.00", session.Screen);
      var listed = session.Listed("expense");
      // Only 8.20 and 14.00 remain listed, both with status 1, and the picked North site is
      // expected as site id 2.
      Assert.Equal(new[] { 8.2m, 14m }, listed.Select(e => (decimal)e["value"]).OrderBy(v => v));
      Assert.All(listed, e => Assert.Equal(1, (int)e["status"]));
      Assert.Equal(2, (int)listed.Single(e => (decimal)e["value"] == 14m)["siteid"]);
    }

    [Fact]
    public void J23_messages_are_read_replied_acknowledged_and_sent_to_the_office()
    {
      using var session = new PhoneSession();
      session.Register();
      session.LogIn(2222);
      Assert.Contains("hint=\"Reply required\"", session.Run("page 2", "tap lstMessages 5"));
      // A reply of only spaces is refused, and the message screen stays open.
      Assert.Contains("#lblMessageTitle \"Office notice\"", session.Run("type txtReply   ", "tap btnReply"));
      session.Run("type txtReply Noted, thanks", "tap btnReply", "wait", "tap lstMessages 3");
      Assert.Contains("#btnAcknowledge", session.Screen);
      session.Run("tap btnAcknowledge", "wait", "menu Call centre", "type textMessageText Van 2 needs new tyres", "tap buttonSend", "wait");
      var listed = session.Listed("message");
      Assert.NotNull((string)listed.Single(m => (long)m["id"] == 701)["repliedatdatetime"]);
      // The reply is expected under the message's group id, sent by person 102.
      Assert.Equal("Noted, thanks", (string)listed.Single(m => (string)m["groupuniqueid"] == "153868a4-c7b5-4d08-8888-dc393f48246d" && (long?)m["senderpeopleid"] == 102)["text"]);
      // Acknowledging produces a separate "Instruction Ack" message whose text is "Acknowledged".
      Assert.Equal("Acknowledged", (string)listed.Single(m => (string)m["messagetypename"] == "Instruction Ack")["text"]);
      // A message to the call centre is expected with receiver 0.
      Assert.Equal(0, (long)listed.Single(m => (string)m["text"] == "Van 2 needs new tyres")["receiverpeopleid"]);
    }

    [Fact]
    public void Survey_paths_jump_to_their_target_back_returns_and_an_endpoint_finishes_early()
    {
      using var session = ClockedInAtRiverside();
      // On survey 1, answering No jumps straight to Item 8, and Finish shows disabled there.
      var jumped = session.Run("page 6", "tap lstSurveys 1", "check rNo", "tap btn_next");
      Assert.Contains("*Item 8", jumped);
      Assert.Contains("#btn_next \"Finish\" (disabled)", jumped);
      // Back returns to Item 1 with the No answer still checked.
      var back = session.Run("tap btn_back");
      Assert.Contains("*Item 1", back);
      Assert.Contains("#rNo [x]", back);
      session.Run("back", "tap lstSurveys 0", "check rNo", "tap btn_next");
      // On survey 0, No jumps to Item 5, and finishing there stores just two answers.
      Assert.Contains("*Item 5 | Item 6", session.Screen);
      Assert.Contains("#btn_next \"Finish\"", session.Run("type txtResponse Back door lock broken"));
      session.Run("tap btn_next", "wait");
      Assert.Equal(new[] { "0", "Back door lock broken" }, session.Listed("surveyitemresponse").Select(a => (string)a["score"]));
    }

    [Fact]
    public void Without_expense_types_a_new_expense_says_so_and_closes()
    {
      // Writes a copy of the sample data with an empty expense-type array next to the test
      // binaries, and the session loads that copy by file name.
      var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData", "sample-data.json")));
      data["data"]["expensetype"] = new JArray();
      File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "TestData", "no-expense-types.json"), data.ToString());
      using var session = new PhoneSession("no-expense-types.json");
      session.Register();
      session.LogIn(2222);
      var screen = session.Run("page 4", "menu New expense");
      Assert.Contains("== MainActivity ==", screen);
      Assert.Contains("-- toast: There are no expense types", screen);
    }

    [Fact]
    public void An_audit_left_without_answers_keeps_no_response()
    {
      using var session = ClockedInAtRiverside();
      session.Run("page 7", "tap lstAudits 0", "tap lstResponses 2", "tap lstResponses 3");
      // Opening the audit and tapping items creates local response 401. Leaving through both back
      // buttons without answers is expected to remove it and send nothing.
      Assert.NotNull(PellaTra.Logic.DbLogic.GetAuditResponse(401));
      session.Run("tap btnSurveyAreaBack", "tap btnBack", "wait");
      Assert.Null(PellaTra.Logic.DbLogic.GetAuditResponse(401));
      Assert.Empty(session.Listed("auditresponse"));
    }
  }
}
