// The example host's own pages: the home page, a plain product page, and the widget zones as the host's pages render them.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Customers;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Infrastructure;

public class HomeController : Controller
{
    [HttpGet("", Name = "HomePage")]
    public IActionResult Index() => Content("Example host of the ProductRewards plug-in");
}

public class ProductController : Controller
{
    [HttpGet("product/{productId:int}")]
    public async Task<IActionResult> ProductDetails(int productId, [FromServices] IProductService productService) =>
        await productService.GetProductByIdAsync(productId) is Product product ? Content(product.Name) : NotFound();
}

public class WidgetsController : Controller
{
    /// <summary>Renders the plug-in's component for a zone that it lists; the admin zones get the product or customer of the id</summary>
    [HttpGet("widgets/{zone}")]
    public async Task<IActionResult> Zone(string zone, int id, [FromServices] IWidgetPlugin plugin,
        [FromServices] IProductService productService, [FromServices] ICustomerService customerService)
    {
        if (!(await plugin.GetWidgetZonesAsync()).Contains(zone))
            return NotFound();

        object additionalData = zone switch
        {
            AdminWidgetZones.ProductDetailsBlock => await productService.GetProductByIdAsync(id) is Product product
                ? new ProductModel { Id = product.Id, Name = product.Name, Published = product.Published } : null,
            AdminWidgetZones.CustomerDetailsBlock => await customerService.GetCustomerByIdAsync(id) is Customer customer
                ? new CustomerModel { Id = customer.Id, Email = customer.Email } : null,
            _ => null
        };
        return ViewComponent(plugin.GetWidgetViewComponent(zone), new { widgetZone = zone, additionalData });
    }
}
