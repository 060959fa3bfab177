/*
 * Database-backed tests of BOItems: they check the status text for each item type and state
 * number, both through a user's resources and through a given lookup, and the tag template built
 * from a mandator's pattern, creating mandators and users through TestDatabase with a fresh Guid
 * in each mandator name.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Xunit;

namespace Tests
{
    public class BOItemsTests
    {
        [Fact]
        public void StatusMessagesComeFromTheUsersResources()
        {
            var mandatorId = TestDatabase.AddMandator("Status " + Guid.NewGuid());
            var user = AppUser.Get(TestDatabase.AddUser(mandatorId, "status", "Ann", "Lee"));

            Assert.Equal("Not attempted", BOItems.GetStatusMessage(0, ItemType.Test, user));
            Assert.Equal("Correct", BOItems.GetStatusMessage(2, ItemType.Test, user));
            Assert.Equal("Wrong", BOItems.GetStatusMessage(3, ItemType.Test, user));
            // A test has no text for state 1, so the result is the empty string rather than null.
            Assert.Equal("", BOItems.GetStatusMessage(1, ItemType.Test, user));
            // The same state number reads differently per type: 2 is Completed for a theme,
            // Participated for a training, Called for a document, Successful for a module and
            // Finished for a poll.
            Assert.Equal("Completed", BOItems.GetStatusMessage(2, ItemType.Theme, user));
            Assert.Equal("Incomplete", BOItems.GetStatusMessage(1, ItemType.Theme, user));
            Assert.Equal("Participated", BOItems.GetStatusMessage(2, ItemType.Training, user));
            Assert.Equal("Not called", BOItems.GetStatusMessage(0, ItemType.Document, user));
            Assert.Equal("Called", BOItems.GetStatusMessage(2, ItemType.Document, user));
            Assert.Equal("Successful", BOItems.GetStatusMessage(2, ItemType.Module, user));
            Assert.Equal("Not attempted", BOItems.GetStatusMessage(0, ItemType.Module, user));
            Assert.Equal("Finished", BOItems.GetStatusMessage(2, ItemType.Poll, user));
            // A video in state 0 reads Incomplete, and a forum has no text even for state 2.
            Assert.Equal("Incomplete", BOItems.GetStatusMessage(0, ItemType.Video, user));
            Assert.Equal("", BOItems.GetStatusMessage(2, ItemType.Forum, user));
        }

        [Fact]
        public void StatusMessagesUseTheGivenLookup()
        {
            var keys = new List<string>();
            // The lookup records each key it gets and returns it upper-cased, so the asserts show
            // which key was asked for and that its answer is returned unchanged.
            Func<string, string> lookup = key => { keys.Add(key); return key.ToUpperInvariant(); };

            Assert.Equal("ADMINTOOL.STATE.SUCCESSFUL", BOItems.GetStatusMessage(2, ItemType.Video, lookup));
            Assert.Equal("", BOItems.GetStatusMessage(1, ItemType.Training, lookup));
            Assert.Equal("", BOItems.GetStatusMessage(2, ItemType.Link, lookup));
            // Only one key was requested: the training in state 1 and the link got empty text
            // without calling the lookup.
            Assert.Equal(new[] { "AdminTool.State.Successful" }, keys);
        }

        [Fact]
        public void TagTemplateFillsTheMandatorsPattern()
        {
            // The pattern combines the current year, the item type, the title cut to 24 characters
            // and a counter placeholder.
            var withPattern = TestDatabase.AddMandator("Tags " + Guid.NewGuid(), "{currentYear}-{itemType}-{itemTitleMax24}-{nnnn}");
            var user = AppUser.Get(TestDatabase.AddUser(withPattern, "tags", "Ann", "Lee"));
            // The 26-letter title keeps its first 24 letters, and {nnnn} comes out as %.
            Assert.Equal(DateTime.Now.Year + "-Document-ABCDEFGHIJKLMNOPQRSTUVWX-%", BOItems.GetTagTemplateForItems(user, ItemType.Document, "ABCDEFGHIJKLMNOPQRSTUVWXYZ"));
            // A theme appears as WBT in the tag, not under its enum name.
            Assert.Equal(DateTime.Now.Year + "-WBT-Short-%", BOItems.GetTagTemplateForItems(user, ItemType.Theme, "Short"));

            var withoutPattern = TestDatabase.AddMandator("No tags " + Guid.NewGuid());
            var other = AppUser.Get(TestDatabase.AddUser(withoutPattern, "notags", "Ann", "Lee"));
            // A mandator without a pattern yields null, not an empty template.
            Assert.Null(BOItems.GetTagTemplateForItems(other, ItemType.Document, "Title"));
        }
    }
}
