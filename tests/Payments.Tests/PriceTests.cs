/*
 * Checks the price parser on formatted price strings. It covers amount and currency from US and
 * European formats, how a lone comma and unreadable or missing text are treated, and how preferred
 * symbols pick the code for a symbol several currencies share. It also checks how StoreKit
 * payment-cancel errors are told apart by domain and code.
 */
using System.Collections.Generic;
using Telrania.Purchases.IosStoreKit.Models;
using Telrania.Purchases.Utils;

namespace Payments.Tests
{
    public class PriceTests
    {
        [Theory]
        [InlineData("$1,234.50", 1234.50, "USD")]
        [InlineData("1.234,50 €", 1234.50, "EUR")]
        public void Price_strings_parse_to_amount_and_currency(string text, double amount, string currency)
        {
            Assert.True(PriceParser.Default.TryParseDecimalPrice(text, out var price));
            Assert.True(PriceParser.Default.TryGetCurrencyCode(text, out var code));

            // The amount arrives as a double because attribute arguments cannot be decimal
            // constants, so it is cast before comparing.
            Assert.Equal((decimal)amount, price);
            Assert.Equal(currency, code);
        }

        [Fact]
        public void Separators_and_unknown_text_follow_the_parser_rules()
        {
            // A single comma followed by three digits is read as a decimal separator here, not a
            // thousands one, so "1,234" parses as 1.234.
            Assert.True(PriceParser.Default.TryParseDecimalPrice("1,234", out var loneComma));
            Assert.Equal(1.234m, loneComma);
            Assert.False(PriceParser.Default.TryParseDecimalPrice("free", out _));
            Assert.False(PriceParser.Default.TryParseDecimalPrice(null, out _));
            // Fails on empty text yet still sets the code to USD, so the out value is a default
            // even when the call fails.
            Assert.False(PriceParser.Default.TryGetCurrencyCode("", out var empty));
            Assert.Equal("USD", empty);
            // Returns the symbol as written, without mapping it to a code.
            Assert.Equal("€", PriceParser.Default.GetCurrencySymbol("€ 4,99"));
        }

        [Fact]
        public void Preferred_symbols_decide_which_currency_a_shared_symbol_means()
        {
            // The parser knows $ as USD, then CAD is preferred for $.
            var parser = new PriceParser(new Dictionary<string, string> { { "USD", "$" } });
            parser.SetPreferredCurrencySymbols(new Dictionary<string, string> { { "CAD", "$" } });

            // A bare $ follows the preference, while an explicit code in the text keeps its own
            // meaning.
            Assert.True(parser.TryGetCurrencyCode("$5", out var code));
            Assert.Equal("CAD", code);
            Assert.True(parser.TryGetCurrencyCode("5 USD", out code));
            Assert.Equal("USD", code);
        }

        [Fact]
        public void Only_a_store_kit_cancel_counts_as_a_cancelled_payment()
        {
            // The domain is written in lower case yet still counts as StoreKit's, with code 2
            // named PaymentCancelled.
            var cancelled = new NsError { Domain = "skerrordomain", Code = 2 };
            // The same code in another domain is neither a cancel nor given a StoreKit code name.
            var other = new NsError { Domain = "NSURLErrorDomain", Code = 2 };

            Assert.True(cancelled.IsPaymentCancelledError());
            Assert.Equal("PaymentCancelled", cancelled.GetSkErrorCodeName());
            Assert.False(other.IsPaymentCancelledError());
            Assert.Null(other.GetSkErrorCodeName());
        }
    }
}
