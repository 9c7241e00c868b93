// The example host's own tables and the data that a new database starts with.
using System;
using System.Threading.Tasks;
using FluentMigrator;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Services.Configuration;

/// <summary>
/// Program.cs applies this assembly's Installation migrations only when the data file does not
/// exist yet, and it runs them before SeedAsync, so these tables are there when the seed rows are
/// inserted.
/// </summary>
[NopMigration("2024/01/01 00:00:00:0000000", "Example host base schema", MigrationProcessType.Installation)]
public class HostSchemaMigration : Migration
{
    public override void Up()
    {
        // One table per host entity that the registered host services read. The plug-in's own
        // tables come from its own migrations, which Program.cs applies after seeding.
        Create.TableFor<Store>();
        Create.TableFor<Language>();
        Create.TableFor<LocaleStringResource>();
        Create.TableFor<LocalizedProperty>();
        Create.TableFor<Setting>();
        Create.TableFor<Customer>();
        Create.TableFor<RewardPointsHistory>();
        Create.TableFor<Product>();
        Create.TableFor<UrlRecord>();
        Create.TableFor<Address>();
        Create.TableFor<Order>();
        Create.TableFor<OrderItem>();
        Create.TableFor<Discount>();
        Create.TableFor<MessageTemplate>();
        Create.TableFor<EmailAccount>();
        Create.TableFor<QueuedEmail>();
        Create.TableFor<ScheduleTask>();
        Create.TableFor<ActivityLog>();
    }

    /// <summary>
    /// Down is empty, so rolling this migration back leaves every table above in place.
    /// </summary>
    public override void Down()
    {
    }

    /// <summary>One store and language, an admin (customer 1) and a registered customer (2), products, a discount and an e-mail account</summary>
    public static async Task SeedAsync(IServiceProvider services)
    {
        // The repositories and the setting service are registered as scoped, so they are resolved
        // from a scope created here rather than from the root provider. The scope is disposed when
        // the method ends.
        using var scope = services.CreateScope();
        T Get<T>() => scope.ServiceProvider.GetRequiredService<T>();

        await Get<IRepository<Store>>().InsertAsync(new Store { Name = "Example store", Url = "http://127.0.0.1:5080/" });
        await Get<IRepository<Language>>().InsertAsync(new Language { Name = "English", Published = true });
        // The admin is inserted before the registered customer so that, in an empty table, they
        // get ids 1 and 2 in that order.
        await Get<IRepository<Customer>>().InsertAsync(new Customer { Email = "admin@example.com", FirstName = "Ada", LastName = "Admin", IsRegistered = true, IsAdmin = true });
        await Get<IRepository<Customer>>().InsertAsync(new Customer { Email = "customer@example.com", FirstName = "Carl", LastName = "Customer", IsRegistered = true });
        foreach (var name in new[] { "Blue mug", "Red kettle", "Green teapot" })
        {
            var product = new Product { Name = name, Published = true };
            await Get<IRepository<Product>>().InsertAsync(product);
            // The URL record reads product.Id right after the insert, so it depends on InsertAsync
            // setting the new id on the entity. Worked example: "Green teapot" becomes the slug
            // "green-teapot".
            await Get<IRepository<UrlRecord>>().InsertAsync(new UrlRecord { EntityName = nameof(Product), EntityId = product.Id, Slug = name.ToLowerInvariant().Replace(' ', '-') });
        }
        await Get<IRepository<Discount>>().InsertAsync(new Discount { Name = "Referral thanks", RequiresCouponCode = true, CouponCode = "THANKS10" });
        var emailAccount = new EmailAccount { Email = "shop@example.com", DisplayName = "Example store" };
        await Get<IRepository<EmailAccount>>().InsertAsync(emailAccount);
        // The same applies here: the default e-mail account id is read from the entity that was
        // just inserted, and it is stored as a setting for store 0, the default for this settings
        // call.
        await Get<ISettingService>().SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = emailAccount.Id });
    }
}
