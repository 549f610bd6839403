/*
 * Checks how MetadataHelper resolves paths and finds references, using a store built by
 * MetadataStoreTests.NewStore and passed in explicitly. Paths are walked segment by segment from a
 * context type. The walk follows ReferenceType to other classes and finds nested ClassInfos below
 * the context. The tests fix which member is returned, when the result is null, and that an empty
 * store throws.
 */
using System;
using OblaVo.Metadata;
using Xunit;

namespace OblaVo.Metadata.Tests
{
    /// <summary>Every store here is a new one, never MetadataStore.Instance.</summary>
    public class MetadataHelperTests
    {
        /// <summary>
        /// A new store for each test, because xUnit creates a new instance per test, so an added
        /// SiteID member never leaks into another test.
        /// </summary>
        readonly MetadataStore mStore = MetadataStoreTests.NewStore();

        [Fact]
        public void GetMemberForPropertyFollowsReferencesAlongThePath()
        {
            // DepartmentID references Department, so Name resolves on Department.
            MemberInfo name = MetadataHelper.GetMemberForProperty(mStore, "Issue", "Issue.DepartmentID.Name");

            Assert.Same(mStore.GetClassInfo("Department").GetMember("Name"), name);
        }

        [Fact]
        public void GetMemberForPropertyReadsTheStoreItIsGiven()
        {
            ClassInfo issue = mStore.GetClassInfo("Issue");

            Assert.Same(issue.GetMember("Title"), MetadataHelper.GetMemberForProperty(mStore, "Issue.Title"));
            // The context and the type may be passed separately or joined in the path.
            Assert.Same(issue.GetMember("Title"), MetadataHelper.GetMemberForProperty(mStore, "Issue", "Issue", "Title"));
        }

        [Fact]
        public void GetMemberForPropertySearchesBelowAnotherContextAndStopsAtXml()
        {
            ClassInfo issue = mStore.GetClassInfo("Issue");

            // Action is nested under Issue, so it resolves from the Issue context.
            Assert.Same(issue.GetClassInfo("Action").GetMember("Summary"), MetadataHelper.GetMemberForProperty(mStore, "Issue", "Action.Summary"));
            Assert.Same(issue.GetClassInfo("Action").GetMember("Summary"), MetadataHelper.GetMemberForProperty(mStore, "Issue", "Action", "Summary"));
            // Details is Xml, so the walk stops there and gives Details rather than looking for
            // Severity.
            Assert.Same(issue.GetMember("Details"), MetadataHelper.GetMemberForProperty(mStore, "Issue", "Issue.Details.Severity"));
            // Title references nothing, so Length can't be followed and the result is null.
            Assert.Null(MetadataHelper.GetMemberForProperty(mStore, "Issue", "Issue.Title.Length"));
        }

        [Fact]
        public void GetMemberForPropertyGivesNullForAnUnknownTypeOrMember()
        {
            mStore.GetClassInfo("Issue").AddMember(new MemberInfo { Name = "SiteID", ReferenceType = "Site" });

            Assert.Null(MetadataHelper.GetMemberForProperty(mStore, "Issue.Owner.Name"));
            Assert.Null(MetadataHelper.GetMemberForProperty(mStore, "Risk.Title"));
            Assert.Null(MetadataHelper.GetMemberForProperty(mStore, "Issue", "Risk.Title"));
            Assert.Null(MetadataHelper.GetMemberForProperty(mStore, "Risk", "Issue.Title"));
            // SiteID references Site, which the store doesn't hold, so the path ends in null.
            Assert.Null(MetadataHelper.GetMemberForProperty(mStore, "Issue.SiteID.Owner.Name"));
        }

        [Fact]
        public void GetBaseObjectCustomisationPathRestartsAtEachType()
        {
            // The result restarts at the last type reached: DepartmentID leads to Department,
            // giving Department.Name.
            Assert.Equal("Department.Name", MetadataHelper.GetBaseObjectCustomisationPath(mStore, "Issue", "Issue.DepartmentID.Name"));
            Assert.Equal("Action.Summary", MetadataHelper.GetBaseObjectCustomisationPath(mStore, "Issue", "Issue.Action.Summary"));
            Assert.Equal("Issue.Title", MetadataHelper.GetBaseObjectCustomisationPath(mStore, "Issue", "Issue.Title"));
            Assert.Equal("Groups.Name", MetadataHelper.GetBaseObjectCustomisationPath(mStore, "Issue", "Groups.Name"));
            mStore.GetClassInfo("Issue").AddMember(new MemberInfo { Name = "SiteID", ReferenceType = "Site" });
            // The path restarts at the referenced name Site even though the store has no Site
            // class.
            Assert.Equal("Site.Name", MetadataHelper.GetBaseObjectCustomisationPath(mStore, "Issue", "Issue.SiteID.Name"));
        }

        [Fact]
        public void GetColumnsReferencingObjectListsEveryReferenceInTheGivenStore()
        {
            var columns = MetadataHelper.GetColumnsReferencingObject(mStore, "Department");

            // Each entry joins the referencing mapping table, the column and that type's primary
            // key with colons. The nested Action's reference is included.
            Assert.Equal(2, columns.Count);
            Assert.Contains("Issue:DepartmentID:IssueID", columns.ToArray());
            Assert.Contains("IssueAction:OwnerDepartmentID:ActionID", columns.ToArray());
        }

        [Fact]
        public void AnEmptyStoreIsRefused()
        {
            var empty = new MetadataStore();

            // Each helper throws InvalidOperationException on an empty store rather than returning
            // null.
            Assert.Throws<InvalidOperationException>(() => MetadataHelper.GetMemberForProperty(empty, "Issue.Title"));
            Assert.Throws<InvalidOperationException>(() => MetadataHelper.GetColumnsReferencingObject(empty, "Department"));
            Assert.Throws<InvalidOperationException>(() => MetadataHelper.GetBaseObjectCustomisationPath(empty, "Issue", "Issue.Title"));
        }
    }
}
