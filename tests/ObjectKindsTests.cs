/*
 * Converts one old database that mixes every kind of object and shares that single run across the
 * tests through an xUnit class fixture. Each test then checks one kind of object or one outcome.
 * The kinds checked are text notes, messages and their contacts, MMS, blog posts, location tags,
 * calendar contexts and the objects that fail.
 */
using System;
using System.Linq;

using Nokia.MPlatform.MItems;
using Xunit;

namespace Nokia.LBDBConv.Tests
{
    /// <summary>
    /// One conversion of a database that mixes every kind of object with location keywords,
    /// calendar entries, senders and recipients, an unknown MIME type, a missing file and an unreadable date.
    /// </summary>
    public sealed class MixedDatabase : IDisposable
    {
        /// <summary>
        /// "Buy milk" is 8 characters plus 1016 dots, which makes 1024 ASCII characters and so 1024
        /// bytes on disk; big.txt adds "!" for 1025.
        /// </summary>
        public static readonly string Note = "Buy milk" + new string('.', 1016);

        /// <summary>
        /// One cell shared by the note, whose MCC 244 is expected to become the location tag's
        /// CountryCode.
        /// </summary>
        const string Cell = "<Place CellID='77' CellName='Harbour' Country='Finland' LAC='3' MCC='244' MNC='5'/>";
        /// <summary>
        /// The same contact attributes appear on a sender and a recipient so that both are expected
        /// to resolve to one contact.
        /// </summary>
        const string Ann = "Name='Ann' Number='111' Email='ann@example.com'";
        /// <summary>
        /// The keywords 'Helsinki ' and 'Helsinki' of type 8 are expected to merge, while type 3
        /// gives a second tag. x1's file is never written, and d1 has no File and the date 'soon'.
        /// The four calendar descriptions on b1 cover a dated meeting, a task spanning two days, an
        /// undated anniversary and an entry with no date at all.
        /// </summary>
        const string Objects =
            "<Object LBObjectGUID='n1' Name='Note' ObjectMimeType='text/plain' File='note.txt' ObjectTime='2006-05-14T10:30:00'>" +
            "<LocationTag Keyword='Helsinki ' KeywordType='8'/>" + Cell + "</Object>" +
            "<Object LBObjectGUID='n2' Name='Big' ObjectMimeType='text/plain' File='big.txt'/>" +
            "<Object LBObjectGUID='s1' Name='Sms' ObjectMimeType='application/vnd.nokia.lifeblog.sms' File='s1.txt' LBSubTypeID='1'>" +
            "<Sender " + Ann + "/><LocationTag Keyword='Helsinki' KeywordType='8'/><LocationTag Keyword='Helsinki' KeywordType='3'/></Object>" +
            "<Object LBObjectGUID='s2' Name='Vmg' ObjectMimeType='application/vnd.nokia.lifeblog.vmg' File='s2.vmg' LBSubTypeID='2'>" +
            "<Recipient " + Ann + "/><Recipient Name='Bob' Number='222'/></Object>" +
            "<Object LBObjectGUID='m1' Name='Mms' ObjectMimeType='application/vnd.nokia.lifeblog.mms' File='m1.mms' LBSubTypeID='1'>" +
            "<Sender Name='Bob' Number='222'/></Object>" +
            "<Object LBObjectGUID='b1' Name='Post' ObjectMimeType='application/vnd.nokia.lifeblog.blogpost' File='b1.bpf' ObjectTime='2006-05-14T10:30:00'>" +
            "<Calendar EntryType='1' Description='Helsinki, Meeting, 2006-5-14, 10:00-11:30'/>" +
            "<Calendar EntryType='2' Description='Report, 2006-5-15 - 2006-5-16, 9:00-17:30'/>" +
            "<Calendar EntryType='3' Description='Birthday'/>" +
            "<Calendar EntryType='1' Description='Lunch, Bob'/></Object>" +
            "<Object LBObjectGUID='b2' Name='Plain' ObjectMimeType='application/vnd.nokia.lifeblog.blogpost' File='b2.bpf'/>" +
            "<Object LBObjectGUID='u1' Name='Unknown' ObjectMimeType='application/x-unknown' File='u1.bin'/>" +
            "<Object LBObjectGUID='x1' Name='Missing' ObjectMimeType='image/jpeg' File='x1.jpg'/>" +
            "<Object LBObjectGUID='d1' Name='Undated' ObjectMimeType='image/jpeg' ObjectTime='soon'/>";

        public readonly OldDatabase Db;
        public readonly Conversion Run;

        public MixedDatabase()
        {
            // Files are written for every object except x1 and d1. Each post file has URI and
            // Title lines followed by [Html] and/or [Text] sections.
            Db = new OldDatabase(Objects).File("note.txt", Note).File("big.txt", Note + "!")
                .File("s1.txt", "Hello").File("s2.vmg", "Hi both").File("m1.mms", "mms").File("u1.bin", "?")
                .File("b1.bpf", "URI: http://blog.example.com/1\nTitle: A day out\n[Html]\n<p>Sun</p>\n[Text]\nSun")
                .File("b2.bpf", "URI: http://blog.example.com/2\nTitle: Plain\n[Text]\nOnly text");
            // Batches of three over eleven objects.
            Run = new Conversion(Db.Folder).Run(3);
        }

        public void Dispose()
        {
            Db.Dispose();
        }
    }

    public class ObjectKindsTests : IClassFixture<MixedDatabase>
    {
        const string MDE = MDSConstants.M_MDE_NS, NP = MDSConstants.NP_NOKIAPHOTOS_NS;

        readonly Conversion run;

        public ObjectKindsTests(MixedDatabase db)
        {
            // Every test reads the same run, so none may change the store.
            run = db.Run;
        }

        /// <summary>
        /// Keeps links that start with "relation:" and strips that prefix by its length plus one to
        /// get the target GUID. It resolves each GUID to an item and returns the only one with the
        /// title. For "sender:{x}" and "sender" the cut is at 7. Single throws on zero or several
        /// matches.
        /// </summary>
        IMItem Linked(string fromGUID, string relation, string title)
        {
            return run.LinksFrom(fromGUID).Where(l => l.StartsWith(relation + ":")).Select(l => run.Item(l.Substring(relation.Length + 1)))
                .Single(i => (string)i.Properties["Title", MDE] == title);
        }

        [Fact]
        public void ConvertsTextNotes()
        {
            IMItem note = run.Item("{n1}");
            Assert.Equal("TextNote", note.SchemaType);
            // The note's full 1024-character file text is expected in Text, and the item keeps no
            // URI.
            Assert.Equal(MixedDatabase.Note, note.Properties["Text", NP]);
            Assert.Equal("text/plain", note.Properties["ItemType", MDE]);
            Assert.False(note.Properties.KeyExists("URI", MDE));
        }

        [Fact]
        public void ANoteFileOver1024BytesFails()
        {
            // Big's 1025-byte file is one over the limit, while Note's 1024 bytes convert.
            Assert.Contains("Big", run.Failed);
            Assert.DoesNotContain("Note", run.Failed);
        }

        [Fact]
        public void ConvertsSmsAndVmgWithSenderOrRecipients()
        {
            IMItem sms = run.Item("{s1}"), vmg = run.Item("{s2}");
            Assert.Equal("Message", sms.SchemaType);
            Assert.Equal("Hello", sms.Properties["MessageText", MDE]);
            Assert.Equal(MDSConstants.M_MESSAGE_SMS_MIMETYPE, sms.Properties["ItemType", MDE]);
            Assert.False(sms.Properties.KeyExists("URI", MDE));
            // LBSubTypeID 1 is expected to mean received and 2 sent. Both the SMS and the VMG map
            // to the SMS MIME type.
            Assert.Equal(true, sms.Properties["Received", MDE]);
            Assert.Equal("111", Linked("{s1}", "sender", "Ann").Properties["Number", MDE]);

            Assert.Equal("Hi both", vmg.Properties["MessageText", MDE]);
            Assert.Equal(MDSConstants.M_MESSAGE_SMS_MIMETYPE, vmg.Properties["ItemType", MDE]);
            Assert.Equal(false, vmg.Properties["Received", MDE]);
            Assert.Equal(new[] { "Ann", "Bob" }, run.LinksFrom("{s2}").Where(l => l.StartsWith("recipient:"))
                .Select(l => run.Item(l.Substring(10)).Properties["Title", MDE]));
        }

        [Fact]
        public void ConvertsMmsKeepingItsFile()
        {
            IMItem mms = run.Item("{m1}");
            Assert.Equal("Message", mms.SchemaType);
            Assert.Equal(MDSConstants.M_MESSAGE_MMS_MIMETYPE, mms.Properties["ItemType", MDE]);
            // Unlike the SMS, the MMS keeps a URI to its file.
            Assert.EndsWith("m1.mms", (string)mms.Properties["URI", MDE]);
        }

        [Fact]
        public void ConvertsBlogPostsFromThePostFile()
        {
            IMItem post = run.Item("{b1}");
            Assert.Equal("BlogEntry", post.SchemaType);
            // The permalink and title come from the post file's URI and Title lines, not from the
            // object's Name.
            Assert.Equal("http://blog.example.com/1", post.Properties["Permalink", NP]);
            Assert.Equal("<p>Sun</p>", post.Properties["Body", NP]);
            Assert.Equal("A day out", post.Properties["Title", MDE]);
            // b2 has no [Html] section, so its body is the [Text] section.
            Assert.Equal("Only text", run.Item("{b2}").Properties["Body", NP]);
        }

        [Fact]
        public void LocationKeywordsBecomeLocationTags()
        {
            // The type-8 keyword becomes an auto location tag that takes the object's cell, with
            // CellID 77 and CountryCode 244 from MCC.
            IMItem auto = Linked("{n1}", "related", "Helsinki");
            Assert.Equal("LocationTag", auto.SchemaType);
            Assert.Equal((int)MDSConstants.ENPLocationTagTypes.AutoLocation, auto.Properties["Type", NP]);
            Assert.Equal(77, auto.Properties["CellID", NP]);
            Assert.Equal("Harbour", auto.Properties["CellName", NP]);
            Assert.Equal(244, auto.Properties["CountryCode", NP]);

            // The type-3 keyword becomes the other, normal tag, which has no cell fields.
            IMItem normal = run.Items("LocationTag").Single(t => t.GUID != auto.GUID);
            Assert.Equal((int)MDSConstants.ENPLocationTagTypes.Normal, normal.Properties["Type", NP]);
            Assert.False(normal.Properties.KeyExists("CellID", NP));
        }

        [Fact]
        public void CalendarEntriesBecomeDependentCalendarContexts()
        {
            // The description "Helsinki, Meeting, 2006-5-14, 10:00-11:30" is expected to give that
            // two-part title, with start and end on the 14th.
            IMItem meeting = Linked("{b1}", "related", "Helsinki, Meeting");
            Assert.Equal("CalendarContext", meeting.SchemaType);
            Assert.Equal(new DateTime(2006, 5, 14, 10, 0, 0), meeting.Properties["StartTime", MDE]);
            Assert.Equal(new DateTime(2006, 5, 14, 11, 30, 0), meeting.Properties["EndTime", MDE]);
            // The single link into the meeting is expected to carry LinkType 1.
            Assert.Equal(1, run.Items("Link", "Link.ToGUID = \"" + meeting.GUID + "\"").Single().Properties["LinkType", MDE]);
        }

        [Fact]
        public void CalendarDescriptionsGiveTitleStartAndEnd()
        {
            // "2006-5-15 - 2006-5-16, 9:00-17:30" spans two days: it starts at 9:00 on the 15th
            // and ends at 17:30 on the 16th.
            IMItem task = Linked("{b1}", "related", "Report");
            Assert.Equal(new DateTime(2006, 5, 15, 9, 0, 0), task.Properties["StartTime", MDE]);
            Assert.Equal(new DateTime(2006, 5, 16, 17, 30, 0), task.Properties["EndTime", MDE]);

            // The anniversary has no date of its own, so its start is expected to be the date part
            // of the post's ObjectTime in UTC.
            DateTime objectTime = new DateTime(2006, 5, 14, 10, 30, 0).ToUniversalTime();
            IMItem anniversary = Linked("{b1}", "related", "Birthday");
            Assert.Equal(objectTime.Date, anniversary.Properties["StartTime", MDE]);
            Assert.False(anniversary.Properties.KeyExists("EndTime", MDE));

            // "Lunch, Bob" has no date or time part, so both parts stay in the title and neither
            // time is set.
            IMItem undated = Linked("{b1}", "related", "Lunch, Bob");
            Assert.False(undated.Properties.KeyExists("StartTime", MDE));
            Assert.False(undated.Properties.KeyExists("EndTime", MDE));
        }

        [Fact]
        public void UnknownTypesAndMissingFilesFailWhileTheRestConverts()
        {
            // Failures are listed in database order: too large, unknown MIME type, missing file
            // and unreadable date.
            Assert.Equal(new[] { "Big", "Unknown", "Missing", "Undated" }, run.Failed);
            // Four-character GUIDs are the braced two-letter objects: n1, s1, s2, m1, b1 and b2
            // make six.
            Assert.Equal(6, run.Items("Item").Count(i => i.GUID.Length == 4));
        }

        [Fact]
        public void ContactsAndLocationTagsAreSharedAcrossObjects()
        {
            Assert.Equal(new[] { "Ann", "Bob" }, run.Items("ContactContext").Select(c => c.Properties["Title", MDE]).OrderBy(t => t));
            // Ann as s1's sender and as s2's recipient must be the same contact item.
            Assert.Equal(Linked("{s1}", "sender", "Ann").GUID, Linked("{s2}", "recipient", "Ann").GUID);
            Assert.Equal(Linked("{m1}", "sender", "Bob").GUID, Linked("{s2}", "recipient", "Bob").GUID);

            // Three location keywords give two tags, because the two type-8 'Helsinki' keywords
            // merge.
            Assert.Equal(2, run.Items("LocationTag").Count);
            Assert.Equal(Linked("{n1}", "related", "Helsinki").GUID,
                run.Items("LocationTag").Single(t => t.Properties.KeyExists("CellID", NP)).GUID);
            // s1 links to both tags, the shared auto tag and the normal one from its type-3
            // keyword.
            Assert.Equal(2, run.LinksFrom("{s1}").Count(l => l.StartsWith("related:")));
        }
    }
}
