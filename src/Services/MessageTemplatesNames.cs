/*
 * Defines the system name, subject and HTML body for the plugin's three email templates: points
 * awarded, points removed, and the referral invitation sent to a friend. Percent-delimited
 * placeholders are replaced by message tokens when the email is built; Product.FriendEmail,
 * Product.Points and Product.Discount come from AddProductRewardTokensAsync.
 */
using Nop.Core.Domain.Messages;
using Nop.Services.Messages;
using MelveVo.Plugin.Referral.ProductRewards.Domain;

namespace MelveVo.Plugin.Referral.ProductRewards.Services
{
    public static class MessageTemplateAddPoints
    {
        /// <summary>
        /// Gets a unique name of this message template
        /// </summary>
        public static string SystemName => "MelveVo.Referral.MessageTemplate.AddPoints";
        
        /// <summary>
        /// The subject contains HTML bold tags as well as the friend's name tokens.
        /// </summary>
        public static string Subject  => "Your friend <b>%Product.FriendFirstName% %Product.FriendLastName%</b> has joined.";

        /// <summary>
        /// Verbatim string, so the line breaks and HTML are kept as written; %Product.Points% is
        /// filled from the reward's point count.
        /// </summary>
        public static string Body => @"
<div>Hi,</div><br />
<p>You have been awarded <strong>%Product.Points%</strong> Points for referring %Product.FriendFirstName% %Product.FriendLastName% to our %Store.Name%.</p><br />
<p>We know that you most likely won&rsquo;t believe this opportunity exists, but there it is, it’s real. If you are frugal with your point usage, as most are, you will have plenty to start using amazing discounts and offers. Our payout is quite fair and we are sure you are going to make a profit.</p><br />
<div>%Store.Name%</div>";
    }

public static class MessageTemplateRemovePoints
    {
        /// <summary>
        /// Gets a unique name of this message template
        /// </summary>
        public static string SystemName => "MelveVo.Referral.MessageTemplate.RemovePoints";
        
        /// <summary>
        /// Uses the same friend name tokens as the add-points subject.
        /// </summary>
        public static string Subject  => "Your friend  <b>%Product.FriendFirstName% %Product.FriendLastName%</b> has joined.";

        /// <summary>
        /// Also shows %Product.FriendEmail%, taken from the reward's ReferralEmail, and names the
        /// product through %Product.ProductName%.
        /// </summary>
        public static string Body => @"
<div>Hi,</div><br />
<p>You have lost <strong>%Product.Points%</strong> Points for referring <strong>%Product.FriendFirstName%  %Product.FriendLastName% (%Product.FriendEmail%)</strong> to our  %Store.Name%.</p><br />
<p>This is because %Product.FriendFirstName% didn’t spend enough on our product %Product.ProductName%. Please don’t get disappointed, however, as later if your friend is going to spend the required amount, your points will be back.</p><br />
<p>Please inform %Product.FriendFirstName% to make the required purchase as soon as possible.</p><br />
<div> %Store.Name% </div>";
    }

public static class MessageTemplateReferralMessage
    {
        /// <summary>
        /// Gets a unique name of this message template
        /// </summary>
        public static string SystemName => "MelveVo.Referral.MessageTemplate.ReferralMessage";
        
        /// <summary>
        /// Addressed to the referred friend and names the referring customer through
        /// %Customer.FullName%.
        /// </summary>
        public static string Subject  => "Your friend <b>%Customer.FullName%</b> has referred you.";

        /// <summary>
        /// %Product.Discount% receives the coupon code chosen by AddProductRewardTokensAsync, or an
        /// empty string when no coupon-bearing discount is configured; %Referral.QuickBuyUrl% is
        /// used both as the link target and as its visible text.
        /// </summary>
        public static string Body => @"
<div>Hi,</div><br />
<p> <strong>%Customer.FullName% (%ReferralMail%)</strong> has recommended <strong>%Product.Name%</strong> and would like you to know about  <strong> %Store.Name%.</strong></p></br>
<p>%CustomerPersonalMessage%</p></br>
<p>Simply click the link below to see this unique product and get a <strong>%Product.Discount% discount</strong> code to apply on your next purchase.</p></br>
<p><a href='%Referral.QuickBuyUrl%'>%Referral.QuickBuyUrl%</a></p></br>
<p>Thank you</p>";
    }
}
