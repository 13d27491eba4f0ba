/*
 * Builds 1099-B records filled the way the validation tests expect a valid one, with payer,
 * recipient, dates and amounts set, so each test can change only the fields it exercises.
 */
using System;
using FireFormData.Forms2023;

namespace Forms2023.Tests
{
    /// <summary>
    /// Records filled as a host fills them.
    /// </summary>
    internal static class Records
    {
        /// <summary>
        /// Each call returns a new instance; the id sets both Id and the account number, so
        /// Valid(3) gets "ACC-3" and records in one batch stay distinct.
        /// </summary>
        public static _1099_B Valid(long id = 1)
        {
            return new _1099_B
            {
                Id = id,
                PAYERS_TIN_ = "12-3456789",
                PAYERS_name1_ = "Acme Brokerage",
                PAYERS_street_address1_ = "100 Main St",
                PAYERS_city_ = "Springfield",
                PAYERS_state_ = "IL",
                PAYERS_postal_code_ = "62701",
                PAYERS_telephone_number_ = "(217) 555-0100",
                LENDERS_email_ = "forms@acme.com",
                RECIPIENTS_TIN_ = "123-45-6789",
                RECIPIENTS_name1_ = "Jane",
                RECIPIENTS_name2_ = "Doe",
                RECIPIENTS_address1_ = "5 Oak Ave",
                RECIPIENTS_city_ = "Peoria",
                RECIPIENTS_state_ = "IL",
                RECIPIENTS_ZIP_ = "61602",
                Description_property_ = "100 sh XYZ Corp",
                Date_acquired_ = new DateTime(2022, 3, 1),
                Date_sold_ = new DateTime(2023, 6, 15),
                Proceeds_ = 1500.25m,
                Cost_other_basis_ = 1200m,
                Short_term_gain_or_loss_ = true,
                Gross_proceeds_ = true,
                Account_number_ = "ACC-" + id,
            };
        }
    }
}
