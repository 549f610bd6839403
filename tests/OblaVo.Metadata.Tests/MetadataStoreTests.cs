/*
 * Checks MetadataStore and its ClassInfo and MemberInfo objects: name lookups, XML loading through
 * the Metadata property, and change events. NewStore builds the fixture that the helper tests also
 * use. The tests show that lookups follow adds, removes and renames made after first use. They
 * show that a type joining the store brings its members and nested types into event reporting. A
 * store loaded from XML reports member changes only after AddReferences has been called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using OblaVo.Metadata;
using Xunit;

namespace OblaVo.Metadata.Tests
{
    public class MetadataStoreTests
    {
        /// <summary>
        /// referenceType defaults to empty and dataType to String.
        /// </summary>
        static MemberInfo Member(string name, string table, string column, string referenceType = "", DataType dataType = DataType.String)
        {
            return new MemberInfo { Name = name, DbTable = table, DbColumn = column, ReferenceType = referenceType, DataType = dataType };
        }

        /// <summary>Issue (with nested Action) and Department; Issue.DepartmentID and Action.OwnerDepartmentID point at Department.</summary>
        internal static MetadataStore NewStore()
        {
            var store = new MetadataStore();
            var issue = new ClassInfo("Issue", "Issue", "IssueID");
            issue.AddMember(Member("Title", "Issue", "Title"));
            // DepartmentID and the nested Action's OwnerDepartmentID are the two references to
            // Department that the helper tests count.
            issue.AddMember(Member("DepartmentID", "Issue", "DepartmentID", "Department", DataType.FlatLookup));
            issue.AddMember(Member("Details", "Issue", "Details", "", DataType.Xml));
            var action = new ClassInfo("Action", "IssueAction", "ActionID");
            action.AddMember(Member("Summary", "IssueAction", "Summary"));
            action.AddMember(Member("OwnerDepartmentID", "IssueAction", "OwnerDepartmentID", "Department", DataType.FlatLookup));
            // Action is nested in Issue and is not added to the store itself.
            issue.AddClassInfo(action);
            var department = new ClassInfo("Department", "Department", "DepartmentID");
            department.AddMember(Member("Name", "Department", "Name"));
            store.AddClassInfo(issue);
            store.AddClassInfo(department);
            return store;
        }

        [Fact]
        public void AddedClassesAndMembersAreLookedUpByName()
        {
            var store = NewStore();

            Assert.True(store.HasData);
            ClassInfo issue = store.GetClassInfo("Issue");
            Assert.Equal("IssueID", issue.PrimaryKey);
            Assert.Equal("Department", issue.GetMember("DepartmentID").ReferenceType);
            Assert.Equal("IssueAction", issue.GetClassInfo("Action").MappingTable);
            // Finds Issue's member whose ReferenceType is Department.
            Assert.Equal("DepartmentID", issue.GetMemberReferencingType("Department").Name);
            Assert.Null(store.GetClassInfo("Risk"));
            Assert.Null(issue.GetMember("Risk"));
        }

        [Fact]
        public void LookUpsFollowAddRemoveAndRenameAfterFirstUse()
        {
            var store = new MetadataStore();
            Assert.Null(store.GetClassInfo("Risk"));
            var risk = new ClassInfo("Risk", "Risk", "RiskID");
            store.AddClassInfo(risk);
            // The earlier miss does not stick: the type is found once it has been added.
            Assert.Same(risk, store.GetClassInfo("Risk"));

            Assert.Null(risk.GetMember("Title"));
            Assert.Null(risk.GetClassInfo("Control"));
            var title = Member("Title", "Risk", "Title");
            risk.AddMember(title);
            risk.AddClassInfo(new ClassInfo("Control", "RiskControl", "ControlID"));
            Assert.Same(title, risk.GetMember("Title"));
            Assert.NotNull(risk.GetClassInfo("Control"));

            title.Name = "Caption";
            risk.TypeName = "Hazard";
            // After the renames, the old names miss and the new names find the same objects.
            Assert.Null(risk.GetMember("Title"));
            Assert.Same(title, risk.GetMember("Caption"));
            Assert.Null(store.GetClassInfo("Risk"));
            Assert.Same(risk, store.GetClassInfo("Hazard"));

            risk.RemoveMember(title);
            risk.RemoveClassInfo(risk.GetClassInfo("Control"));
            store.RemoveClassInfo(risk);
            Assert.Null(risk.GetMember("Caption"));
            Assert.Null(risk.GetClassInfo("Control"));
            Assert.Null(store.GetClassInfo("Hazard"));
            // Removing its only type leaves the store without data.
            Assert.False(store.HasData);
        }

        [Fact]
        public void MetadataLoadsXmlThatDeclaresUtf16IntoAnEmptyStoreOnly()
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(MetadataStore), new[] { typeof(ClassInfo), typeof(MemberInfo) }).Serialize(writer, NewStore());
            // XmlSerializer writing to a StringWriter declares utf-16, which loading must accept.
            Assert.Contains("utf-16", writer.ToString());

            var store = new MetadataStore();
            Assert.Null(store.GetClassInfo("Issue"));
            // Setting Metadata on an empty store loads its types, nested types and members.
            store.Metadata = writer.ToString();

            ClassInfo issue = store.GetClassInfo("Issue");
            Assert.Equal("Issue", issue.MappingTable);
            Assert.Equal(DataType.Xml, issue.GetMember("Details").DataType);
            Assert.Equal("ActionID", issue.GetClassInfo("Action").PrimaryKey);
            Assert.Equal("Name", store.GetClassInfo("Department").GetMember("Name").DbColumn);

            var other = new MetadataStore();
            other.AddClassInfo(new ClassInfo("Risk", "Risk", "RiskID"));
            // A store that already holds a type ignores the XML and keeps only Risk.
            other.Metadata = writer.ToString();
            Assert.Single(other.ClassInfosList);
            Assert.Null(other.GetClassInfo("Issue"));
        }

        [Fact]
        public void ChangesRaiseEventsWithTheirKindAndParent()
        {
            var store = NewStore();
            var classEvents = new List<MetadataClassInfoChangedEventArgs>();
            var memberEvents = new List<MetadataMemberInfoChangedEventArgs>();
            store.MetadataClassInfoChanged += (s, e) => classEvents.Add(e);
            store.MetadataMemberInfoChanged += (s, e) => memberEvents.Add(e);

            ClassInfo issue = store.GetClassInfo("Issue");
            var note = new ClassInfo("Note", "IssueNote", "NoteID");
            issue.AddClassInfo(note);
            note.TypeName = "Comment";
            issue.RemoveClassInfo(note);
            var risk = new ClassInfo("Risk", "Risk", "RiskID");
            store.AddClassInfo(risk);
            store.RemoveClassInfo(risk);

            var member = Member("Due", "Issue", "Due");
            issue.AddMember(member);
            member.Name = "DueDate";
            issue.RemoveMember(member);

            // The class events are: note added, renamed and removed, then risk added and removed.
            // A rename is reported as Changed.
            Assert.Equal(new[] { ChangeType.Added, ChangeType.Changed, ChangeType.Removed, ChangeType.Added, ChangeType.Removed },
                classEvents.ConvertAll(e => e.ChangeType).ToArray());
            // A change to a nested type carries its parent, while a top-level type has a null
            // parent.
            Assert.Same(issue, classEvents[0].ParentClassInfo);
            Assert.Same(note, classEvents[1].ChangedClassInfo);
            Assert.Null(classEvents[3].ParentClassInfo);
            Assert.Same(risk, classEvents[4].ChangedClassInfo);
            Assert.Equal(new[] { ChangeType.Added, ChangeType.Changed, ChangeType.Removed }, memberEvents.ConvertAll(e => e.ChangeType).ToArray());
            Assert.All(memberEvents, e => Assert.Same(member, e.ChangedMemberInfo));
        }

        [Fact]
        public void ATypeJoiningTheStoreBringsItsMembersAndNestedTypes()
        {
            var store = NewStore();
            int events = 0;
            store.MetadataClassInfoChanged += (s, e) => events++;
            store.MetadataMemberInfoChanged += (s, e) => events++;
            var note = new ClassInfo("Note", "IssueNote", "NoteID");
            var text = Member("Text", "IssueNote", "Text");
            note.AddMember(text);
            var reply = new ClassInfo("Reply", "NoteReply", "ReplyID");
            note.AddClassInfo(reply);
            store.GetClassInfo("Issue").AddClassInfo(note);
            // The handlers were already attached when text and reply joined the detached note, but
            // those adds raise nothing. The only events come from the note joining, this rename
            // and the two renames below.
            store.GetClassInfo("Department").GetMember("Name").Name = "Title";

            text.Name = "Body";
            reply.TypeName = "Answer";
            // 4 = note added, Name renamed, text renamed and reply renamed.
            Assert.Equal(4, events);
        }

        [Fact]
        public void ALoadedStoreRaisesEventsOnlyAfterAddReferences()
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(MetadataStore), new[] { typeof(ClassInfo), typeof(MemberInfo) }).Serialize(writer, NewStore());
            var store = new MetadataStore();
            store.Metadata = writer.ToString();
            int events = 0;
            store.MetadataMemberInfoChanged += (s, e) => events++;
            MemberInfo summary = store.GetClassInfo("Issue").GetClassInfo("Action").GetMember("Summary");

            summary.Name = "Subject";
            // A rename right after loading raises no event.
            Assert.Equal(0, events);
            store.AddReferences();
            summary.Name = "Summary";
            // After AddReferences, one rename raises exactly one event.
            Assert.Equal(1, events);
        }
    }
}
