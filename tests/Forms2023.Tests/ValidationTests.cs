/*
 * Checks what Validate reports for 1099-B records built from the stock valid record with one or a
 * few fields changed. A result carries IsValid, the record Id and a JSON-like Message, "{  }" when
 * nothing fails and otherwise quoted field:message pairs, where a field with several failures
 * joins them with '|'. Failing payer fields add an isPayerValid flag, failing recipient fields add
 * an isRecipientValid flag, and a form entry gathers the distinct messages. The tests also cover
 * setter truncation and upper-casing and the derived city, state and ZIP strings.
 */
using System;
using FireFormData.Forms2023;
using FireFormInterfaces;
using Xunit;

namespace Forms2023.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void ValidRecordPassesAndMissingPayerTinIsSummarised()
        {
            // Id 42 is carried through to the result unchanged.
            _1099_B record = Records.Valid(42);

            ValidationResult valid = record.Validate();
            Assert.True(valid.IsValid);
            Assert.Equal(42, valid.Id);
            Assert.Equal("{  }", valid.Message);

            record.PAYERS_TIN_ = null;
            ValidationResult invalid = record.Validate();
            Assert.False(invalid.IsValid);
            // Field errors come first, then the payer flag, then the form summary, each pair
            // separated by a comma and a space.
            Assert.Equal("{ \"PAYERS_TIN_\":\"This field is required.\", \"isPayerValid\":\"false\", \"form\":\"This field is required.\" }",
                invalid.Message);
        }

        [Fact]
        public void CorrectedRecordValidatesCleanAgain()
        {
            _1099_B record = Records.Valid();
            // An empty string fails the required check the same way null does; restoring the value
            // shows that each call re-validates from current values and keeps no earlier error.
            record.PAYERS_city_ = "";
            Assert.False(record.Validate().IsValid);

            record.PAYERS_city_ = "Springfield";
            Assert.Equal("{  }", record.Validate().Message);
        }

        [Fact]
        public void PayerRules()
        {
            _1099_B record = Records.Valid();
            record.PAYERS_name1_ = "Acme @ Co";
            record.PAYERS_country_ = "CA";
            record.PAYERS_state_ = "ZZ";
            record.PAYERS_postal_code_ = "1234";
            record.PAYERS_telephone_number_ = "555-01";
            record.LENDERS_email_ = "nobody";
            // A street address made only of spaces and zeros is rejected by the address rule.
            record.PAYERS_street_address1_ = " 000 ";
            string message = record.Validate().Message;

            Assert.Contains("\"PAYERS_name1_\":\"Payer name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.\"", message);
            Assert.Contains("\"PAYERS_country_\":\"Only US is accepted for Payer country.\"", message);
            Assert.Contains("\"PAYERS_state_\":\"Please enter a valid state code.\"", message);
            Assert.Contains("\"PAYERS_postal_code_\":\"Please enter a valid ZIP code.\"", message);
            Assert.Contains("\"PAYERS_telephone_number_\":\"Please enter a valid phone number.\"", message);
            Assert.Contains("\"LENDERS_email_\":\"Please enter a valid email.\"", message);
            Assert.Contains("\"PAYERS_street_address1_\":\"Please enter a valid Address.\"", message);
            Assert.Contains("\"isPayerValid\":\"false\"", message);
            // Only payer fields were changed, so the recipient flag stays out of the message.
            Assert.DoesNotContain("isRecipientValid", message);
        }

        [Fact]
        public void UsRecipientRules()
        {
            _1099_B record = Records.Valid();
            // A whitespace-only TIN counts as missing, and a four-digit ZIP fails the format.
            record.RECIPIENTS_TIN_ = " ";
            record.RECIPIENTS_name2_ = null;
            record.RECIPIENTS_state_ = "il";
            record.RECIPIENTS_ZIP_ = "6160";
            string message = record.Validate().Message;

            Assert.Contains("\"RECIPIENTS_TIN_\":\"This field is required.\"", message);
            Assert.Contains("\"RECIPIENTS_name2_\":\"This field is required.\"", message);
            // The recipient state is kept as entered, so lower case fails the US list.
            Assert.Contains("\"RECIPIENTS_state_\":\"Please enter a valid state code.\"", message);
            Assert.Contains("\"RECIPIENTS_ZIP_\":\"Please enter a valid ZIP code.\"", message);
            Assert.Contains("\"isRecipientValid\":\"false\"", message);
            Assert.DoesNotContain("isPayerValid", message);
        }

        [Fact]
        public void ForeignRecipientSkipsStateListAndZipFormat()
        {
            _1099_B record = Records.Valid();
            // With a non-US country, the state list and ZIP format are not checked, so a province
            // code and a postal code containing a space both pass.
            record.RECIPIENTS_country_ = "CA";
            record.RECIPIENTS_state_ = "ON";
            record.RECIPIENTS_city_ = "Toronto";
            record.RECIPIENTS_ZIP_ = "M5V 2T6";
            Assert.Equal("{  }", record.Validate().Message);
            // Foreign addresses append ", country" after the ZIP, while the US payer line ends at
            // the ZIP.
            Assert.Equal("Toronto, ON M5V 2T6, CA", record.RECIPIENTS_city_state_country_zip_);
            Assert.Equal("Springfield, IL 62701", record.PAYERS_city_state_country_zip_);

            // An unknown country code still fails, and the ZIP remains required for foreign
            // recipients.
            record.RECIPIENTS_country_ = "ZZ";
            record.RECIPIENTS_ZIP_ = "";
            string message = record.Validate().Message;
            Assert.Contains("\"RECIPIENTS_country_\":\"Please enter a valid country code.\"", message);
            Assert.Contains("\"RECIPIENTS_ZIP_\":\"This field is required.\"", message);
        }

        [Fact]
        public void AmountPatternsAndTwelveDigitLimits()
        {
            _1099_B record = Records.Valid();
            // Three decimal places and a negative cost both fail the amount pattern, and the test
            // expects each of those fields to carry the twelve-digit message as well.
            record.Proceeds_ = 1.234m;
            record.Cost_other_basis_ = -5m;
            // 10000000000 fails the length rule, while 9999999999.99, ten digits plus two
            // decimals, passes with no entry at all.
            record.Wash_loss_disallowed_ = 10000000000m;
            record.Accrued_market_discount_ = 9999999999.99m;
            string message = record.Validate().Message;

            Assert.Contains("\"Proceeds_\":\"Please enter a valid amount.|You can only enter up to 12 numeric characters in Box 1d.\"", message);
            Assert.Contains("\"Cost_other_basis_\":\"Please enter a valid amount.|You can only enter up to 12 numeric characters in Box 1e.\"", message);
            Assert.Contains("\"Wash_loss_disallowed_\":\"You can only enter up to 12 numeric characters in Box 1g.\"", message);
            Assert.DoesNotContain("Accrued_market_discount_", message);
            // The form summary lists "Please enter a valid amount." only once, although two fields
            // produced it.
            Assert.Contains("\"form\":\"Please enter a valid amount.|You can only enter up to 12 numeric characters in Box 1d.|You can only enter up to 12 numeric characters in Box 1e.|You can only enter up to 12 numeric characters in Box 1g.\"", message);

            // Negative proceeds with two decimals are accepted, and null amounts pass the pattern
            // and length rules.
            record.Proceeds_ = -20.5m;
            record.Cost_other_basis_ = null;
            record.Wash_loss_disallowed_ = null;
            Assert.True(record.Validate().IsValid);
        }

        [Fact]
        public void AtLeastOneAmountIsRequired()
        {
            _1099_B record = Records.Valid();
            // With boxes 1d and 1e cleared, and 1g and 11 left unset by Records.Valid, the one-of
            // rule reports on Wash_loss_disallowed_.
            record.Proceeds_ = null;
            record.Cost_other_basis_ = null;
            string message = record.Validate().Message;
            Assert.Contains("\"Wash_loss_disallowed_\":\"There must be an amount in at least one of these Boxes: 1d, 1e, 1g, or 11.\"", message);
        }

        /// <summary>
        /// Clears the sale dates, boxes 1d and 1e, and the term and proceeds checkboxes so that
        /// only contract amounts remain; 100 + (-40), with the third contract box unset, totals 60
        /// and matches box 11.
        /// </summary>
        private static _1099_B ContractsRecord()
        {
            _1099_B record = Records.Valid();
            record.Date_acquired_ = null;
            record.Date_sold_ = null;
            record.Proceeds_ = null;
            record.Cost_other_basis_ = null;
            record.Short_term_gain_or_loss_ = null;
            record.Gross_proceeds_ = null;
            record.Profit_loss_closed_contracts_ = 100m;
            record.loss_open_contracts_17_ = -40m;
            record.Aggregate_profit_loss_contracts_ = 60m;
            return record;
        }

        [Fact]
        public void BoxElevenMustEqualTheTotalOfEightToTen()
        {
            _1099_B record = ContractsRecord();
            Assert.True(record.Validate().IsValid);

            // At 61 the total no longer matches, and the error is reported on both box 11 and
            // loss_open_contracts_18_.
            record.Aggregate_profit_loss_contracts_ = 61m;
            string message = record.Validate().Message;
            Assert.Contains("\"Aggregate_profit_loss_contracts_\":\"Box 11 must be equal to the total of Boxes 8, 9, and 10.\"", message);
            Assert.Contains("\"loss_open_contracts_18_\":\"Box 11 must be equal to the total of Boxes 8, 9, and 10.\"", message);

            record = ContractsRecord();
            // A proceeds amount or an applicable-checkbox letter alongside the contract boxes is
            // reported as a conflict.
            record.Proceeds_ = 5m;
            Assert.Contains("\"Proceeds_\":\"If Boxes 8, 9, 10, or 11 are completed", record.Validate().Message);

            record = ContractsRecord();
            record.Applicable_checkbox_ = "A";
            Assert.Contains("\"Applicable_checkbox_\":\"If Boxes 8, 9, 10, or 11 are completed", record.Validate().Message);
        }

        [Fact]
        public void DatesMustFallInRange()
        {
            _1099_B record = Records.Valid();
            // Both ends of the range are inclusive: 1/1/1800 and 12/31/2023 pass, while one day
            // outside either end fails.
            record.Date_acquired_ = new DateTime(1800, 1, 1);
            record.Date_sold_ = new DateTime(2023, 12, 31);
            Assert.True(record.Validate().IsValid);

            record.Date_acquired_ = new DateTime(1799, 12, 31);
            record.Date_sold_ = new DateTime(2024, 1, 1);
            string message = record.Validate().Message;
            Assert.Contains("\"Date_acquired_\":\"Date in Box 1b must be between 1/1/1800 and 12/31/2023.\"", message);
            Assert.Contains("\"Date_sold_\":\"Date in Box 1c must be between 1/1/1800 and 12/31/2023.\"", message);
        }

        [Fact]
        public void CheckboxRules()
        {
            _1099_B record = Records.Valid();
            // Each change trips one rule: long-term beside the stock short-term flag, net beside
            // gross proceeds, FATCA without an account number, QOF without a sale date, Box 7 with
            // zero proceeds, and basis reported plus noncovered with no cost.
            record.Long_term_gain_or_loss_ = true;
            record.Net_proceeds_ = true;
            record.FATCA_filiing_requirement_ = true;
            record.Account_number_ = null;
            record.QOF_ = true;
            record.Date_sold_ = null;
            record.loss_not_allowed_1d_ = true;
            // Zero fails the greater-than-zero rule for Box 7; the assert below checks only the
            // text, not the field key.
            record.Proceeds_ = 0m;
            record.basis_reported_toIRS_ = true;
            record.noncovered_security_ = true;
            record.Cost_other_basis_ = null;
            // "c" is stored as "C", which is not an allowed letter, while "a" below becomes the
            // allowed "A".
            record.Applicable_checkbox_ = "c";
            string message = record.Validate().Message;

            Assert.Contains("\"Short_term_gain_or_loss_\":\"Both “Short-term gain or loss” and “Long-term gain or loss” are True; please only have one as True.\"", message);
            Assert.Contains("\"Net_proceeds_\":\"Both “Gross proceeds” and “Net proceeds” are True; only one can be True.\"", message);
            Assert.Contains("\"Account_number_\":\"Account Number is required if FATCA Filing Requirement box is True.\"", message);
            Assert.Contains("\"Date_sold_\":\"Box 1c (Date sold or disposed) is required when QOF is True in Box 3.\"", message);
            Assert.Contains("A value greater than zero is required in Box 1d when Box 7 is checked.", message);
            Assert.Contains("\"noncovered_security_\":\"If Box 12 and Box 5 are True, then Box 1e must have a value of zero or greater.\"", message);
            Assert.Contains("\"Applicable_checkbox_\":\"Only values A, B, D, E, or X allowed in the 'Applicable checkbox on Form 8949' field.\"", message);

            record = Records.Valid();
            record.Short_term_gain_or_loss_ = null;
            // Ordinary needs exactly one of the term flags, and with proceeds cleared,
            // Collectibles has no Box 1d amount.
            record.Ordinary_ = true;
            record.Collectibles_ = true;
            record.Proceeds_ = null;
            record.Applicable_checkbox_ = "a";
            message = record.Validate().Message;
            Assert.Contains("\"Ordinary_\":\"If “Ordinary” in Box 2 is True, then you must have either “Short-term gain or loss” or “Long-term gain or loss” as True but not both.\"", message);
            Assert.Contains("\"Collectibles_\":\"Box 1d (Proceeds) is required when Collectibles is True in Box 3.\"", message);
            Assert.DoesNotContain("Applicable_checkbox_", message);
        }

        [Fact]
        public void SettersTruncateAndUpperCase()
        {
            _1099_B record = Records.Valid();
            // The TIN setter keeps the first 11 characters, the state setter upper-cases, the
            // checkbox setter keeps two characters and upper-cases them, and the description is
            // cut to 39.
            record.PAYERS_TIN_ = "12-34567890123";
            record.PAYERS_state_ = "il";
            record.Applicable_checkbox_ = "xyz";
            record.Description_property_ = new string('d', 50);

            Assert.Equal("12-34567890", record.PAYERS_TIN_);
            Assert.Equal("IL", record.PAYERS_state_);
            Assert.Equal("XY", record.Applicable_checkbox_);
            Assert.Equal(39, record.Description_property_.Length);
            // "XY" still fails the letter rule, while the upper-cased state now passes the state
            // list.
            Assert.Contains("\"Applicable_checkbox_\":\"Only values A, B, D, E, or X", record.Validate().Message);
            Assert.DoesNotContain("PAYERS_state_", record.Validate().Message);
        }
    }
}
