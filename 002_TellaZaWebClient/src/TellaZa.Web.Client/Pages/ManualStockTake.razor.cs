/*
 * Runs a storeroom stock take as a series of screens: an intro screen, quantity entry, a review
 * with accuracy figures, an optional recount of items that differed, and a completion screen. On
 * first load and on every session change, the page fetches the last stock take and the next due
 * date, then the storeroom's stock list, through BaseComponent's GetFromServer. Counted quantities
 * are stored in one dictionary keyed by product id, and every screen reads and writes that same
 * dictionary. The review figures are worked out from it on each render. Submitting posts one
 * StockTake record containing a line for every stock item.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TellaZa.Common;
using TellaZa.Common.Dto;
using TellaZa.Web.Client.Components;

namespace TellaZa.Web.Client.Pages;

[Route("/stocktake")]
public class ManualStockTake : BaseComponent
{
    /// <summary>
    /// Screens of the stock take. The page stays on one of these until a button or a table callback
    /// calls SetPage.
    /// </summary>
    private enum Pages
    {
        GettingStarted,
        EnterQuantities,
        Review,
        Recount,
        Complete
    }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Chooses which section BuildRenderTree draws. This only matters once the storeroom, manager
    /// and error checks have passed.
    /// </summary>
    private Pages currentPage = Pages.GettingStarted;
    /// <summary>
    /// Message from the last failed load or submit. While it is set, it replaces every screen, and
    /// it is cleared only when LoadStockTakeData or CompleteStockTake starts.
    /// </summary>
    private string? error;

    private bool loadingStockTake;
    private StockTake? lastStockTake;
    private DateTime? nextDueDate;

    /// <summary>
    /// Null means the list is still loading or a load failed. An empty list blocks every screen
    /// except Getting Started.
    /// </summary>
    private ICollection<Stock>? stocks;
    private bool allowConfirm;
    /// <summary>
    /// Subset of stocks shown on the Recount screen. StartRecount rebuilds it each time that screen
    /// is entered.
    /// </summary>
    private List<Stock> reviewStocks = [];

    /// <summary>
    /// Counted quantity per product id, filled in by StockTakeTable. A product with no entry counts
    /// as zero everywhere it is read.
    /// </summary>
    private Dictionary<int, int> productQtyDict = [];
    private string? stockTakeComments = "";
    /// <summary>
    /// Stays true while a submit is in progress, so repeated clicks on Complete Stock Take send
    /// only one post.
    /// </summary>
    private bool submittingStockTake;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "StockTake container");
        __builder.AddMarkupContent(2, "<div class=\"Title\"><h3>Manual Stock Take</h3></div>");

        // The order of these checks sets their priority: a missing storeroom, then a missing
        // manager id, then an error, then the intro screen. Only after those come the stock-list
        // states and the other screens.
        if (!srId.HasValue)
        {
            __builder.AddMarkupContent(3, "<div class=\"alert alert-secondary\">\r\n\t\t\tNo storeroom selected.\r\n\t\t</div>");
        }
        else if (!Session.StoreroomManagerId.HasValue)
        {
            __builder.AddMarkupContent(4, "<div class=\"alert alert-warning\">\r\n\t\t\tYou must be assigned as a storeroom manager for this storeroom to perform a stock take.\r\n\t\t</div>");
        }
        else if (error != null)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "alert alert-danger");
            __builder.AddContent(7, error);
            __builder.CloseElement();
        }
        else if (currentPage == Pages.GettingStarted)
        {
            __builder.OpenElement(8, "section");
            __builder.AddAttribute(9, "class", "GettingStarted");
            __builder.AddMarkupContent(10, "<div class=\"Header\"><h4>Getting Started</h4></div>\r\n\r\n\t\t\t");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "Body");

            if (loadingStockTake)
            {
                __builder.OpenComponent<Loader>(13);
                __builder.AddComponentParameter(14, "Text", "Loading Stock Take Data");
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(15, "p");
                __builder.AddContent(16, lastStockTake == null
                    ? "This is your first stock take."
                    : $"Your last stock take was on {lastStockTake.Date:dd MMMM yyyy}");
                __builder.CloseElement();

                // A null nextDueDate compares as false here, so the "is due on" wording is shown,
                // with no date after it.
                if (nextDueDate < DateTime.Now)
                {
                    __builder.OpenElement(17, "p");
                    __builder.AddContent(18, "Your next stock take was due on ");
                    __builder.AddContent(19, nextDueDate?.ToString("dd MMMM yyyy"));
                    __builder.AddContent(20, ". Click the button to start this stock take now.");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(21, "p");
                    __builder.AddContent(22, "Your next stock take is due on ");
                    __builder.AddContent(23, nextDueDate?.ToString("dd MMMM yyyy"));
                    __builder.AddContent(24, ". Click the button to start this stock take now.");
                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n\r\n\t\t\t");
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "Footer");
            __builder.OpenElement(28, "button");
            __builder.AddAttribute(29, "class", "btn btn-primary");
            // Clears the counts and comment left by any earlier or cancelled attempt, so each run
            // starts with every product at zero.
            __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { productQtyDict.Clear(); stockTakeComments = ""; SetPage(Pages.EnterQuantities); }));
            __builder.AddMarkupContent(31, "\r\n\t\t\t\t\tGet Started\r\n\t\t\t\t");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (stocks == null)
        {
            // This is reached only after the intro screen, so the stock list can still be loading
            // when the user clicks Get Started.
            __builder.OpenComponent<Loader>(32);
            __builder.AddComponentParameter(33, "Text", "Loading Storeroom Stock data");
            __builder.CloseComponent();
        }
        else if (stocks.Count == 0)
        {
            __builder.AddMarkupContent(34, "<div class=\"alert alert-warning\">\r\n\t\t\tNo stock items found in this storeroom.\r\n\t\t</div>");
        }
        else if (currentPage == Pages.EnterQuantities)
        {
            __builder.OpenElement(35, "section");
            __builder.AddAttribute(36, "class", "EnterQuantities");
            __builder.AddMarkupContent(37, "<div class=\"Header\"><h4>Enter Quantities</h4></div>\r\n\t\t\t");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "Body");
            // The table writes straight into productQtyDict. The page reads the counts from there
            // and does not copy them.
            __builder.OpenComponent<StockTakeTable>(40);
            __builder.AddComponentParameter(41, "Stocks", stocks);
            __builder.AddComponentParameter(42, "ProductQtyDict", productQtyDict);
            // The table raises this callback when it reports that every row is confirmed, which
            // moves on to the review just as Continue does.
            __builder.AddComponentParameter(43, "AllConfirmed", EventCallback.Factory.Create(this, () => { SetPage(Pages.Review); }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(44, "\r\n\r\n\t\t\t");
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "Footer");
            __builder.OpenElement(47, "button");
            __builder.AddAttribute(48, "class", "btn btn-outline-secondary");
            __builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPage(Pages.GettingStarted); }));
            __builder.AddMarkupContent(50, "\r\n\t\t\t\t\tCancel Stock Take\r\n\t\t\t\t");
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\r\n\r\n\t\t\t\t");
            __builder.OpenElement(52, "button");
            __builder.AddAttribute(53, "class", "btn btn-primary");
            __builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPage(Pages.Review); }));
            __builder.AddMarkupContent(55, "\r\n\t\t\t\t\tContinue\r\n\t\t\t\t");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (currentPage == Pages.Review)
        {
            // These figures are recomputed from productQtyDict on every render, so they reflect
            // any recount at once. The correct and incorrect counts always add up to stocks.Count.
            double accuracyPercent = CalcuateAccuracyPercentage();
            int correct = CalculateCorrectQuantities();
            int incorrect = CalculateIncorrectQuantities();

            __builder.OpenElement(56, "section");
            __builder.AddAttribute(57, "class", "Review");
            __builder.AddMarkupContent(58, "<div class=\"Header\"><h4>Stock Take Review</h4></div>\r\n\t\t\t");
            __builder.OpenElement(59, "div");
            __builder.AddAttribute(60, "class", "Body");
            __builder.AddMarkupContent(61, "<h3>Results</h3>\r\n\t\t\t\t");
            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "Results");
            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "class", "AccuracyWrapper");
            __builder.OpenElement(66, "h2");
            __builder.AddAttribute(67, "class", "Accuracy");
            __builder.AddContent(68, $"{accuracyPercent}%");
            __builder.CloseElement();
            __builder.AddMarkupContent(69, "\r\n\t\t\t\t\t\t");
            __builder.AddMarkupContent(70, "<h6>\r\n\t\t\t\t\t\t\tAccuracy\r\n\t\t\t\t\t\t</h6>");
            __builder.CloseElement();
            __builder.AddMarkupContent(71, "\r\n\t\t\t\t\t");
            __builder.OpenElement(72, "div");
            __builder.AddAttribute(73, "class", "Details");
            __builder.OpenElement(74, "p");
            __builder.AddMarkupContent(75, "\r\n\t\t\t\t\t\t\tTotal Items: ");
            __builder.AddContent(76, stocks.Count);
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "\r\n\t\t\t\t\t\t");
            __builder.OpenElement(78, "p");
            __builder.AddContent(79, correct);
            __builder.AddMarkupContent(80, " quantities as expected\r\n\t\t\t\t\t\t");
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\r\n\t\t\t\t\t\t");
            __builder.OpenElement(82, "p");
            __builder.AddContent(83, incorrect);
            __builder.AddMarkupContent(84, " quantities differed\r\n\t\t\t\t\t\t");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(85, "\r\n\r\n\t\t\t\t");
            __builder.AddMarkupContent(86, "<h3>Comments (Optional)</h3>\r\n\t\t\t\t");
            __builder.OpenElement(87, "textarea");
            __builder.AddAttribute(88, "class", "form-control");
            __builder.AddAttribute(89, "rows", "4");
            __builder.AddAttribute(90, "value", stockTakeComments);
            // Binds on the change event, so the comment is stored when the textarea loses focus
            // rather than on each keystroke.
            __builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder<string?>(this, __value => stockTakeComments = __value, stockTakeComments));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(92, "\r\n\r\n\t\t\t");
            __builder.OpenElement(93, "div");
            __builder.AddAttribute(94, "class", "Footer");
            __builder.OpenElement(95, "button");
            __builder.AddAttribute(96, "class", "btn btn-outline-secondary");
            __builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPage(Pages.GettingStarted); }));
            __builder.AddMarkupContent(98, "\r\n\t\t\t\t\tCancel Stock Take\r\n\t\t\t\t");
            __builder.CloseElement();

            // A recount is offered only when at least one product's counted quantity differs from
            // its expected quantity.
            if (incorrect > 0)
            {
                __builder.OpenElement(99, "button");
                __builder.AddAttribute(100, "class", "btn btn-warning");
                __builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartRecount));
                __builder.AddMarkupContent(102, "\r\n\t\t\t\t\t\tRecount Differed Products\r\n\t\t\t\t\t");
                __builder.CloseElement();
            }

            __builder.OpenElement(103, "button");
            __builder.AddAttribute(104, "class", "btn btn-primary");
            // Submits every stock item, not only the recounted ones, using the current dictionary
            // values.
            __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CompleteStockTake()));
            __builder.AddMarkupContent(106, "\r\n\t\t\t\t\tComplete Stock Take\r\n\t\t\t\t");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (currentPage == Pages.Recount)
        {
            __builder.OpenElement(107, "section");
            __builder.AddAttribute(108, "class", "Recount");
            __builder.AddMarkupContent(109, "<div class=\"Header\"><h4>Recount</h4></div>\r\n\t\t\t");
            __builder.OpenElement(110, "div");
            __builder.AddAttribute(111, "class", "Body");
            // Shows only the items that differed, but writes into the shared productQtyDict.
            // Recounted values replace the earlier entries, and going back to Review recalculates
            // over all stocks.
            __builder.OpenComponent<StockTakeTable>(112);
            __builder.AddComponentParameter(113, "Stocks", reviewStocks);
            __builder.AddComponentParameter(114, "ProductQtyDict", productQtyDict);
            __builder.AddComponentParameter(115, "AllConfirmed", EventCallback.Factory.Create(this, () => { SetPage(Pages.Review); }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(116, "\r\n\r\n\t\t\t");
            __builder.OpenElement(117, "div");
            __builder.AddAttribute(118, "class", "Footer");
            __builder.OpenElement(119, "button");
            __builder.AddAttribute(120, "class", "btn btn-outline-secondary");
            __builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPage(Pages.GettingStarted); }));
            __builder.AddMarkupContent(122, "\r\n\t\t\t\t\tCancel Stock Take\r\n\t\t\t\t");
            __builder.CloseElement();
            __builder.AddMarkupContent(123, "\r\n\r\n\t\t\t\t");
            __builder.OpenElement(124, "button");
            __builder.AddAttribute(125, "class", "btn btn-primary");
            __builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPage(Pages.Review); }));
            __builder.AddMarkupContent(127, "\r\n\t\t\t\t\tContinue\r\n\t\t\t\t");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (currentPage == Pages.Complete)
        {
            __builder.AddMarkupContent(128, "<section class=\"Complete\"><div class=\"Header\"><h4>Stock Take Complete</h4></div>\r\n\t\t\t<div class=\"Body\"><div class=\"alert alert-success\">\r\n\t\t\t\t\tStock take has been completed successfully.\r\n\t\t\t\t</div></div></section>");
        }
        else
        {
            __builder.AddMarkupContent(129, "<div class=\"alert alert-warning\">\r\n\t\t\tUnsupported page requested.\r\n\t\t</div>");
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Read from the session on every access, so it follows storeroom changes without any stored
    /// copy.
    /// </summary>
    private int? srId => Session.CurrentStoreroomId;

    /// <summary>
    /// Stock-take data is awaited before the stock list. Because LoadStockTakeData clears error
    /// first, a failure in LoadStocks is not wiped out afterwards.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadStockTakeData();
        await LoadStocks();
    }

    private async Task LoadStockTakeData()
    {
        // Shows the loader on the intro screen. The finally block resets this flag on every exit
        // path, including the early return and a thrown exception.
        loadingStockTake = true;
        error = null;

        try
        {
            if (!srId.HasValue)
            {
                // With no storeroom, nothing is fetched, and the render shows the "No storeroom
                // selected" message instead.
                return;
            }

            var lastUrl = $"StockTake/GetLastStockTake?srId={srId}";
            lastStockTake = await GetFromServer<StockTake>(lastUrl);

            var dueUrl = $"StockTake/GetNextDueDate?srId={srId}";
            nextDueDate = await GetFromServer<DateTime>(dueUrl);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
        finally
        {
            loadingStockTake = false;
        }
    }

    private async Task LoadStocks()
    {
        // Setting this to null first makes the page show the loader again while the list reloads
        // after a session change. It also stays null if the request throws.
        stocks = null;

        try
        {
            if (!srId.HasValue)
            {
                return;
            }

            var url = $"StockTake/GetStoreroomStocks?srId={srId}";
            stocks = await GetFromServer<List<Stock>>(url);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
    }

    private void SetPage(Pages page)
    {
        currentPage = page;
    }

    private void StartRecount()
    {
        // Picks the items whose counted quantity (zero if none was entered) is not equal to
        // CurrentQty. For example, an item expected at 4 with no count entered is picked; an item
        // expected at 0 with no count is not.
        reviewStocks = stocks!
            .Where(s => productQtyDict.GetValueOrDefault(s.Product.Id, 0) != s.CurrentQty)
            .ToList();

        allowConfirm = false;
        SetPage(Pages.Recount);
    }

    private async Task CompleteStockTake()
    {
        // Makes the method ignore re-entry while a previous post is still awaiting its response.
        if (submittingStockTake)
        {
            return;
        }

        submittingStockTake = true;
        error = null;

        try
        {
            if (!srId.HasValue)
            {
                return;
            }

            // Builds one line per stock item, pairing the expected CurrentQty with the counted
            // quantity (zero if none was entered). StoreroomManagerId falls back to 0, but the
            // render only offers this button when a manager id is present.
            var stockTake = new StockTake
            {
                StoreroomId = srId.Value,
                Date = DateTime.Now,
                StoreroomManagerId = Session.StoreroomManagerId.GetValueOrDefault(),
                Comment = stockTakeComments,
                StockTakeProducts = stocks!
                    .Select(s => new StockTakeProduct
                    {
                        ProductId = s.Product.Id,
                        ExpectedQty = s.CurrentQty,
                        ActualQty = productQtyDict.GetValueOrDefault(s.Product.Id, 0)
                    })
                    .ToList()
            };

            var url = "StockTake/SubmitStockTake";
            var response = await Http.PostAsJsonAsync(url, stockTake);
            // Throws on a non-success status, which lands in the catch. The error message then
            // replaces the screen, and the page moves to Complete only after a successful
            // response.
            response.EnsureSuccessStatusCode();

            SetPage(Pages.Complete);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
        finally
        {
            submittingStockTake = false;
        }
    }

    /// <summary>
    /// Accuracy is the share of stock items whose counted quantity matches the expected one, as a
    /// percentage rounded to two decimals.
    /// </summary>
    private double CalcuateAccuracyPercentage()
    {
        int correct = CalculateCorrectQuantities();
        int incorrect = CalculateIncorrectQuantities();
        int totalChecked = correct + incorrect;

        // Both counts are zero only when stocks is empty, and that case reports full accuracy
        // instead of dividing by zero.
        if (totalChecked == 0)
        {
            return 100;
        }

        // For example, 7 matching and 2 differing items give 7 / 9 * 100 = 77.777…, which rounds
        // to 77.78.
        return Math.Round((double)correct / totalChecked * 100, 2);
    }

    /// <summary>
    /// Counts items whose counted quantity, or zero when none was entered, equals CurrentQty. It
    /// assumes stocks has loaded, which the render order makes sure of before Review.
    /// </summary>
    private int CalculateCorrectQuantities()
    {
        return stocks!.Count(s =>
            productQtyDict.GetValueOrDefault(s.Product.Id, 0) == s.CurrentQty);
    }

    /// <summary>
    /// Counts the complement of CalculateCorrectQuantities using the same zero default, so the two
    /// always sum to the number of stock items.
    /// </summary>
    private int CalculateIncorrectQuantities()
    {
        return stocks!.Count(s =>
            productQtyDict.GetValueOrDefault(s.Product.Id, 0) != s.CurrentQty);
    }

    /// <summary>
    /// Returns to the intro screen and reloads both data sets for the new session. It calls
    /// StateHasChanged after each step, so the page first shows the loader and then each result as
    /// it arrives.
    /// </summary>
    protected override async void OnSessionChangedAsync()
    {
        SetPage(Pages.GettingStarted);
        StateHasChanged();

        await LoadStockTakeData();
        StateHasChanged();

        await LoadStocks();
        StateHasChanged();
    }
}
