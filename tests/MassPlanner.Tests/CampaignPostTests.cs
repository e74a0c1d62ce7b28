/*
 * Tests how Campaign and Post build and check posts. GetFinalPostText spins the text and
 * signature, joins them and cuts the result to the account's platform limit. Post.Validate reports
 * missing content and a source URL without a scheme. The campaign's post lists are edited and
 * searched for unique text and images. Each test gets its own TempWorkingStorage, which xUnit
 * disposes through Dispose after the test.
 */
using System;
using System.Linq;
using MassPlanner.Domain;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// A campaign's posts: final text, validation, scheduling items and unique images.
    /// </summary>
    public class CampaignPostTests : IDisposable
    {
        private readonly TempWorkingStorage storage = new TempWorkingStorage();

        public void Dispose()
        {
            storage.Dispose();
        }

        private static Post NewPost(string text)
        {
            var post = Post.NewTextImagePost();
            post.Text = text;
            return post;
        }

        private static Campaign CampaignWithSignature(string signature)
        {
            // With EnableSignature on and SignaturePercentage at 100, the tests below expect the
            // signature in every final text.
            return new Campaign { EnableSignature = true, SignatureText = signature, SignaturePercentage = 100 };
        }

        [Fact]
        public void FinalText_SpinsTextAndSignatureAndAppendsTheSignature()
        {
            var campaign = CampaignWithSignature("{Thanks|Cheers}");
            var account = Account.NewAccount("page", Platform.Facebook);

            var text = campaign.GetFinalPostText(NewPost("{Hello|Hi} world"), account);

            // The signature follows the text after a blank line made of two NewLine sequences, so
            // the four possible results pair each greeting with each signature.
            var gap = Environment.NewLine + Environment.NewLine;
            var possible = from greeting in new[] { "Hello", "Hi" }
                           from signature in new[] { "Thanks", "Cheers" }
                           select greeting + " world" + gap + signature;
            Assert.Contains(text, possible);
        }

        [Fact]
        public void FinalText_KeepsTextWithBadSpinSyntaxAndDropsSuchASignature()
        {
            var campaign = CampaignWithSignature("{Thanks");

            var text = campaign.GetFinalPostText(NewPost("{Hello|Hi world"), Account.NewAccount("page", Platform.Facebook));

            // The text with the unclosed brace comes back unchanged, and the broken signature is
            // not appended at all, not even as raw text.
            Assert.Equal("{Hello|Hi world", text);
        }

        [Fact]
        public void FinalText_IsCutToThePlatformLimitAfterTheSignature()
        {
            var campaign = CampaignWithSignature("Thanks");

            // 135 letters plus the blank-line gap and the six letters of Thanks exceed Twitter's
            // 140, so the cut happens after joining: 140 characters ending in two dots.
            var text = campaign.GetFinalPostText(NewPost(new string('a', 135)), Account.NewAccount("tweets", Platform.Twitter));

            Assert.Equal(140, text.Length);
            Assert.EndsWith("..", text);
        }

        [Theory]
        [InlineData("", false, null, new[] { PostValidationStatus.MissingTextAndImage })]
        [InlineData(null, true, null, new PostValidationStatus[0])]
        [InlineData("Hi", false, "www.example.com/page", new[] { PostValidationStatus.InvalidSourceUrl })]
        [InlineData("Hi", false, "https://example.com/page", new PostValidationStatus[0])]
        public void Validate_ReportsMissingContentAndBadSourceUrl(string text, bool withImage, string sourceUrl, PostValidationStatus[] expected)
        {
            // Empty text with no image gives MissingTextAndImage; null text with an image is
            // valid; a source URL with no scheme gives InvalidSourceUrl while an https one passes;
            // a null source URL raises nothing.
            var post = NewPost(text);
            post.SourceUrl = sourceUrl;
            if (withImage)
            {
                // The name alone: registering a file goes through TopViewModel.
                post.ImageResources.Add("photo.jpg");
            }

            Assert.Equal(expected, post.Validate());
        }

        [Fact]
        public void RemoveScheduledItem_RemovesOnlyTheItemWithThatId()
        {
            var campaign = new Campaign { CampaignType = CampaignType.Scheduled };
            var post = NewPost("scheduled");
            var first = post.AddNewPublishingItem();
            var second = post.AddNewPublishingItem();
            var third = post.AddNewPublishingItem();
            campaign.AddPost(post);

            // Only the item whose Id matches is removed, and the other two keep their order.
            campaign.RemoveScheduledItem(second.Id);

            Assert.Equal(new[] { first, third }, post.SchedulingItems);
        }

        [Fact]
        public void DeletePosts_EmptiesActiveAndHistoryPosts()
        {
            var campaign = new Campaign();
            campaign.AddPost(NewPost("waiting"));
            campaign.HistoryPosts.Add(NewPost("sent"));

            campaign.DeletePosts();

            Assert.Empty(campaign.ActivePosts);
            Assert.Empty(campaign.HistoryPosts);
        }

        [Fact]
        public void IsUniqueTextPost_PassesOverAnImageOnlyPost()
        {
            var campaign = new Campaign();
            // The post with null text must be passed over rather than compared, and the stored "Hi
            // " still matches "Hi", so trailing white space does not count.
            campaign.AddPost(NewPost(null));
            campaign.AddPost(NewPost("Hi "));

            Assert.True(campaign.IsUniqueTextPost("Hello"));
            Assert.False(campaign.IsUniqueTextPost("Hi"));
        }

        [Fact]
        public void IsImageUnique_WithUniquePostsOn_AcceptsAnImageNoActivePostHas()
        {
            var campaign = new Campaign { AddUniquePosts = true };
            campaign.AddPost(NewPost("text only"));

            // No active post has any image, so with AddUniquePosts on, a new image counts as
            // unique.
            Assert.True(campaign.IsImageUnique(new ImageRessource { OriginalName = "new.jpg" }));
        }
    }
}
