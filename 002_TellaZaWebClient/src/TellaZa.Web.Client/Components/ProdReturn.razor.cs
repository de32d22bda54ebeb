/*
 * Renders one issued-stock transaction as a return card: product image, code with a colour/size
 * chip, issue date, issued and returned counts, and a numeric quantity box. A quantity the user
 * enters is written straight into the ReturnQtys dictionary the parent passes in, keyed by the
 * transaction's Id, so the parent reads results from that same instance after OnQtyChange fires.
 * Having an entry in that dictionary is also what gives the card its selected CSS class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Linq;
using TellaZa.Common.Dto;
using TellaZa.Common.Extensions;

namespace TellaZa.Web.Client.Components
{
    public class ProdReturn : ComponentBase
    {
        [Parameter] public required Transaction Transaction { get; set; }

        /// <summary>
        /// Shared with the parent and edited in place by ChangeQty; a key present means a quantity
        /// has been entered for that transaction id.
        /// </summary>
        [Parameter] public required Dictionary<int, int> ReturnQtys { get; set; }

        [Parameter] public EventCallback OnQtyChange { get; set; }

        [Parameter] public bool ShowImage { get; set; } = true;

        /// <summary>
        /// Presence of the key means a positive quantity is stored, because ChangeQty removes the
        /// key on zero and only stores values above zero.
        /// </summary>
        bool hasQty => ReturnQtys.ContainsKey(Transaction.Id);
        string productClass
        {
            get
            {
                if (!hasQty)
                    return "";

                return "selected";
            }
        }

        Product product => Transaction.Product;

        /// <summary>
        /// Null colour or size is dropped before joining, so Color "Red" with Size "M" gives "Red •
        /// M" and Color "Red" with no size gives "Red".
        /// </summary>
        string[] colSizeArray => [product?.Color, product?.Size];
        string colSizeString => string.Join(" • ", colSizeArray.Where(s => s != null));
        bool hasColSize => !string.IsNullOrWhiteSpace(colSizeString);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Transaction renders only a notice and returns before any property of it or of
            // its product is read.
            if (Transaction == null)
            {
                builder.AddMarkupContent(0, "<div class=\"alert alert-secondary\">\r\n\t\tNo transaction provided\r\n\t</div>");
                return;
            }

            // Sequence numbers are fixed literals per source position so Blazor's diff can match
            // nodes between renders; keep each one constant and unique when editing.
            builder.OpenElement(1, "div");
            // Appends "selected" when this transaction has an entry in ReturnQtys; otherwise the
            // class ends with a trailing space and no extra name.
            builder.AddAttribute(2, "class", "ProdMod ProdReturn " + productClass);

            if (ShowImage)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "ImgWrapper");
                builder.OpenElement(5, "img");
                builder.AddAttribute(6, "src", product.GetSrc());
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "Details");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "MiniText");
            builder.AddContent(11, product.ProductCode);
            // The chip appears only when colour and size together yield some non-blank text.
            if (hasColSize)
            {
                builder.OpenComponent<MudChip<string>>(12);
                builder.AddComponentParameter(13, "Class", "ms-2");
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(chip => chip.AddContent(15, colSizeString)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n\r\n\t\t\t");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "Note");
            builder.AddMarkupContent(19, "\r\n\t\t\t\tIssued ");
            // Abbreviated day name, unpadded day number, full month name and four-digit year,
            // formatted with the current culture.
            builder.AddContent(20, Transaction.Date.ToString("ddd d MMMM yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n\r\n\t\t\t");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "Note");
            builder.OpenElement(24, "span");
            builder.AddContent(25, Transaction.Qty);
            builder.AddContent(26, " issued");
            builder.CloseElement();
            // Shows the returned count only when ReturnableQty differs from Qty; e.g. Qty 5 with
            // ReturnableQty 3 shows "5 issued" followed by " (" + ReturnedQty + " returned)",
            // while Qty 5 with ReturnableQty 5 shows just "5 issued".
            if (Transaction.ReturnableQty != Transaction.Qty)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "text-info");
                builder.AddContent(29, " (");
                builder.AddContent(30, Transaction.ReturnedQty);
                builder.AddContent(31, " returned)");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n\t\t");

            builder.OpenElement(33, "div");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "input-group");
            builder.AddMarkupContent(36, "<div class=\"input-group-text text-bg-primary\">Qty</div>\r\n\t\t\t\t");
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "class", "form-control");
            builder.AddAttribute(39, "type", "number");
            // Bound to onchange, so ChangeQty runs once the browser commits the value rather than
            // on each keystroke.
            builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeQty));
            // Shows the stored quantity, or 0 when the transaction has no entry yet.
            builder.AddAttribute(41, "value", ReturnQtys.GetValueOrDefault(Transaction.Id, 0));
            builder.AddAttribute(42, "min", "0");
            // min and max only constrain the browser's number input; ChangeQty works with whatever
            // value the change event carries.
            builder.AddAttribute(43, "max", Transaction.ReturnableQty);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        void ChangeQty(ChangeEventArgs args)
        {
            var n = 0;
            // Empty or non-integer text leaves n at 0, so clearing the box behaves like entering
            // 0.
            int.TryParse($"{args.Value}", out n);
            // Zero removes the entry so the card loses its selected class; a negative number
            // matches neither branch and leaves the dictionary unchanged; e.g. "3" stores 3 under
            // Transaction.Id, replacing any earlier value.
            if (n == 0 && hasQty)
            {
                ReturnQtys.Remove(Transaction.Id);
            }
            else if (n > 0)
            {
                ReturnQtys[Transaction.Id] = n;
            }

            // Raised after every change event, including ones that did not modify the dictionary.
            OnQtyChange.InvokeAsync();
        }
    }
}
