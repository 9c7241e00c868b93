/*
 * Exercises the shopper's side over HTTP: the email-a-friend page, the list of a customer's
 * referrals and the public widgets, through clients acting as a known customer or a cookie-keeping
 * guest. Each test sets plug-in settings, sends requests and checks redirects, HTML fragments,
 * stored referral rows and queued emails. The assertions expect the host's catalog to hold
 * products 1 to 3 under the names and slugs they mention.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MelveVo.Plugin.Referral.ProductRewards.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Services.Configuration;
using Xunit;
using static ProductRewards.Tests.HostFixture;

namespace ProductRewards.Tests;

/// <summary>The shopper's pages and the public widgets</summary>
[Collection("host")]
public class PublicTests(HostFixture fixture)
{
    /// <summary>
    /// Posts the email-a-friend form, including the send-email field the submit button would add;
    /// friends is the raw comma-separated text.
    /// </summary>
    private static Task<HttpResponseMessage> SendAsync(HttpClient client, int productId, string friends, string yourEmail) =>
        client.PostAsync($"/productemailafriend/{productId}", Form(("ProductId", productId), ("FriendEmail", friends),
            ("YourEmailAddress", yourEmail), ("PersonalMessage", "Have a look"), ("send-email", "send")));

    /// <summary>
    /// Turns guest use of email-a-friend on or off by saving a CatalogSettings object.
    /// </summary>
    private Task AllowGuestsAsync(bool allow) => fixture.Run(sp =>
        sp.GetRequiredService<ISettingService>().SaveSettingAsync(new CatalogSettings { AllowAnonymousUsersToEmailAFriend = allow }));

    [Fact]
    public async Task Email_a_friend_page_shows_the_form_or_sends_the_shopper_away()
    {
        var client = fixture.Client(CustomerId);
        var hidden = await fixture.InsertAsync(new Product { Name = "Hidden hat", Published = false });
        var limited = await fixture.InsertAsync(new Product { Name = "Limited lid", Published = true });
        await fixture.UseSettingsAsync(settings => settings.MessageForEmailAFriendPage = "Refer and earn");

        var page = await client.GetStringAsync("/productemailafriend/1");

        Assert.Contains("<div class=\"top-message\">Refer and earn</div>", page);
        Assert.Contains("name=\"FriendEmail\"", page);
        // An unknown product id and an unpublished product both redirect to the home page.
        Assert.Equal("/", (await client.GetAsync("/productemailafriend/999999")).Headers.Location.ToString());
        Assert.Equal("/", (await client.GetAsync($"/productemailafriend/{hidden.Id}")).Headers.Location.ToString());

        await fixture.UseSettingsAsync(settings => settings.Enabled = false);
        // Disabled, the page sends the shopper to the product's own page instead.
        Assert.Equal("/product/1", (await client.GetAsync("/productemailafriend/1")).Headers.Location.ToString());

        // This call starts again from the installed settings, so the plug-in is enabled again but
        // limited to listed products; the new product is turned away until a ParticularProduct row
        // names it.
        await fixture.UseSettingsAsync(settings => settings.EnableForParticularProducts = true);
        Assert.Equal($"/product/{limited.Id}", (await client.GetAsync($"/productemailafriend/{limited.Id}")).Headers.Location.ToString());
        await fixture.InsertAsync(new ParticularProduct { ProductId = limited.Id });
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/productemailafriend/{limited.Id}")).StatusCode);
        await fixture.UseSettingsAsync();
    }

    [Fact]
    public async Task Email_a_friend_stores_a_referral_and_queues_the_referral_email_for_each_valid_friend()
    {
        await fixture.UseSettingsAsync();
        var customer = await fixture.InsertAsync(new Customer { Email = NewEmail(), FirstName = "Rita", LastName = "Referrer", IsRegistered = true });
        var (first, second) = (NewEmail(), NewEmail());

        // The friends text puts one invalid entry between two valid addresses, with and without a
        // space after the commas.
        var page = await (await SendAsync(fixture.Client(customer.Id), 1, $"{first}, not-an-email,{second}", customer.Email)).Content.ReadAsStringAsync();

        Assert.Contains($"Your message has been sent to {first}, {second}.", page);
        Assert.Contains("These e-mails are not valid: not-an-email", page);
        var rewards = await fixture.WhereAsync<ProductReward>(reward => reward.CustomerId == customer.Id);
        // Rows come back in Id order, so one referral per valid friend is stored in the order
        // given and the invalid entry gets none.
        Assert.Equal(new[] { first, second }, rewards.Select(reward => reward.ReferralEmail));
        Assert.All(rewards, reward => Assert.Equal((ProductRewardStatus.Sent, 1, 1), (reward.ProductRewardStatus, reward.ProductId, reward.StoreId)));
        var email = Assert.Single(await fixture.WhereAsync<QueuedEmail>(queued => queued.To == first));
        Assert.Equal("Your friend <b>Rita Referrer</b> has referred you.", email.Subject);
        // The product link carries the new referral's id as the RFpr query value.
        Assert.Contains($"<a href='http://127.0.0.1:5080/blue-mug?RFpr={rewards[0].Id}'>", email.Body);
        Assert.Contains($"Rita Referrer ({customer.Email})</strong> has recommended <strong>Blue mug</strong>", email.Body);
        Assert.Equal(("shop@example.com", QueuedEmailPriority.High), (email.From, email.Priority));
    }

    [Fact]
    public async Task Email_a_friend_refuses_missing_wrong_own_and_guest_emails()
    {
        await fixture.UseSettingsAsync(settings => settings.ReferringRequiredPurchase = true);
        var customer = await fixture.InsertAsync(new Customer { Email = NewEmail(), IsRegistered = true });
        var client = fixture.Client(customer.Id);

        // The next four sends are refused and store nothing, as the empty check below confirms: no
        // friend, an invalid own address, the own address in upper case, which the self-referral
        // check still catches, and a list with no valid address.
        Assert.Contains("Enter the e-mail of a friend.", await (await SendAsync(client, 1, "", customer.Email)).Content.ReadAsStringAsync());
        Assert.Contains("Wrong e-mail", await (await SendAsync(client, 1, NewEmail(), "me-at-home")).Content.ReadAsStringAsync());
        Assert.Contains("You cannot refer yourself.", await (await SendAsync(client, 1, customer.Email.ToUpperInvariant(), customer.Email)).Content.ReadAsStringAsync());
        Assert.Contains("Enter at least one valid e-mail of a friend.", await (await SendAsync(client, 1, "nobody, nowhere", customer.Email)).Content.ReadAsStringAsync());
        Assert.Empty(await fixture.WhereAsync<ProductReward>(reward => reward.CustomerId == customer.Id));
        // A valid send from a customer who has never bought product 1 gets the notice tied to
        // ReferringRequiredPurchase.
        Assert.Contains("You earn the points only for products that you have bought.",
            await (await SendAsync(client, 1, NewEmail(), customer.Email)).Content.ReadAsStringAsync());

        var guest = fixture.Client();
        // Guests are turned away while the catalog setting forbids it; this guest client keeps its
        // cookies for the sends below.
        Assert.Contains("Only registered customers can use the e-mail a friend feature", await (await SendAsync(guest, 1, NewEmail(), NewEmail())).Content.ReadAsStringAsync());
        await AllowGuestsAsync(true);
        try
        {
            var friend = NewEmail();
            Assert.Contains("Register with the same e-mail to earn your points.", await (await SendAsync(guest, 1, friend, NewEmail())).Content.ReadAsStringAsync());
            // The stored referral belongs to the guest's own customer record, which is not
            // registered.
            var reward = Assert.Single(await fixture.WhereAsync<ProductReward>(reward => reward.ReferralEmail == friend));
            Assert.False(Assert.Single(await fixture.WhereAsync<Customer>(c => c.Id == reward.CustomerId)).IsRegistered);
        }
        finally
        {
            // Restored in finally, so later tests see guests refused again even after a failed
            // assertion.
            await AllowGuestsAsync(false);
            await fixture.UseSettingsAsync();
        }
    }

    [Fact]
    public async Task My_referrals_lists_the_customers_referrals_and_challenges_a_guest()
    {
        var customer = await fixture.InsertAsync(new Customer { Email = NewEmail(), IsRegistered = true });
        var reward = await fixture.RewardAsync(customer.Id, 2, NewEmail(), ProductRewardStatus.Calculated);

        var page = await fixture.Client(customer.Id).GetStringAsync("/productrewards/myproductreferrals");

        // The list shows the friend's email, a link to the product by its slug and the status
        // name.
        Assert.Contains($"<td>{reward.ReferralEmail}</td>", page);
        Assert.Contains("<a href=\"/red-kettle\">Red kettle</a>", page);
        Assert.Contains("<td>Calculated</td>", page);
        // A guest is redirected to login; AbsolutePath needs an absolute Location and leaves out
        // its query.
        Assert.StartsWith("/Account/Login", (await fixture.Client().GetAsync("/productrewards/myproductreferrals")).Headers.Location.AbsolutePath);
    }

    [Fact]
    public async Task Public_widgets_show_the_referral_and_solicitation_popups_and_messages()
    {
        await fixture.UseSettingsAsync(settings =>
        {
            settings.WidgetZones = "homepage_top_menu,order_details_after_order_summary,information_page_after_body,";
            // The tokens are replaced by the referrer's email and the product name, as the first
            // assertion below shows.
            settings.MessageForPopUpPageForReferral = "%Customer.Email% recommends %Product.Name%";
            settings.SolicitationMessagePopUp = "Join our programme";
            settings.SolicitationMessage = "Refer a friend";
        });
        var reward = await fixture.RewardAsync(CustomerId, 3, NewEmail());
        var guest = fixture.Client();

        // A known RFpr shows the popup for that referral; an unknown one renders nothing.
        Assert.Contains("customer@example.com recommends Green teapot", await guest.GetStringAsync($"/widgets/homepage_top_menu?RFpr={reward.Id}"));
        Assert.Empty(await guest.GetStringAsync("/widgets/homepage_top_menu?RFpr=999999"));
        Assert.Contains("Join our programme", await guest.GetStringAsync("/widgets/homepage_top_menu"));
        // The same guest asking again gets nothing, since the client keeps the cookies from the
        // earlier responses.
        Assert.Empty(await guest.GetStringAsync("/widgets/homepage_top_menu"));
        // Each solicitation widget carries a CSS class for its zone.
        Assert.Contains("solicitation-message order-details", await guest.GetStringAsync("/widgets/order_details_after_order_summary"));
        Assert.Contains("solicitation-message information", await guest.GetStringAsync("/widgets/information_page_after_body"));
        Assert.Contains("<div class=\"solicitation-message\">Refer a friend</div>", await guest.GetStringAsync("/widgets/productsidebarbloks_classic"));
        // cart_contentt is not among the zones configured here, so its widget URL returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/widgets/cart_contentt")).StatusCode);
        await fixture.UseSettingsAsync();
    }
}
