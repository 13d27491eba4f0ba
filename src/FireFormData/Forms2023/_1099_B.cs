/*
 * Holds one 2023 1099-B record as nullable properties, checks it against the form's rules and
 * exports it as named field values. Each string property passes its value through Truncate with
 * its own limit on every write and every read. The explicit IFireFormPayer and IFireFormRecipient
 * members forward to those same properties, so shared code can read and write payer and recipient
 * data without knowing this form. Validate is the entry point: it clears the shared error list,
 * lets PayerValidation, RecipientValidation and FormValidation append failing ValidatorResults
 * through ValidateTrue, and then groups them by field into a JSON-shaped summary. ToFieldData
 * lists every stored value, plus two composed address lines, under names ending in "#".
 */
using FireFormInterfaces;
using LanviLor;
using FireFormValidations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FireFormData.Forms2023
{
    /// <summary>
    /// _1099_B
    /// </summary>
    [FormYear(2023)]
    [FormType("1099-B")]
    [DataObject]
    [DataOperationClass(typeof(_1099_B_DatabaseOperations))]
    public class _1099_B : FireFormInterfaces.Forms2023.I_1099_B, IId, IFormValidation, IFireFormPayer, IFireFormRecipient
    {
        // Use this to implement custom validation not done by attributes
        private List<ValidatorResult> _formErrors = new List<ValidatorResult>();
        /// <summary>
        /// Names of this class's own payer properties. Validate fills this set and then checks each
        /// failing field against it to decide whether to emit isPayerValid false. Because it is a
        /// HashSet, refilling it on every Validate call adds no duplicates.
        /// </summary>
        private HashSet<string> _payerFields = new HashSet<string>();
        /// <summary>
        /// Recipient counterpart of _payerFields. A failing field found here makes Validate emit
        /// isRecipientValid false.
        /// </summary>
        private HashSet<string> _recipientFields = new HashSet<string>();
        //Constructor usually only used to set a default value
        public _1099_B()
        {
            // Both countries start as "US", so a new object already passes the payer rule that
            // accepts only US. The recipient rules that depend on country "US" (the state-code
            // list and the ZIP pattern) also apply until a caller sets another country.
            this.PAYERS_country_ = "US";
            this.RECIPIENTS_country_ = "US";
        }

        /// <summary>
        /// Record key. Validate passes it into the ValidationResult so the caller can match the
        /// summary to its record.
        /// </summary>
        public long Id { get; set; }

        


        /// <summary>
        /// Holds no state filing codes for this form; the array is empty.
        /// </summary>
        private static readonly string[] StateFiling = { };

        /// <summary>
        /// Returns a new list built from StateFiling, so a caller that adds to it or removes from
        /// it leaves the shared static array unchanged. For this form the list is always empty.
        /// </summary>
        public List<string> StateFilingList()
        {
            return new List<string>(StateFiling);
        }



        
        /// <summary>
        /// Backing field for the payer TIN. Only the setter writes it, so it already holds a
        /// truncated value.
        /// </summary>
        private string _PAYERS_TIN_;
        /// <summary>
        /// Truncate(11) runs on both set and get, and the ?. operator keeps null as null instead of
        /// throwing. The same pattern repeats for every string property below with its own limit:
        /// 250 for names, addresses and e-mails, 60 for cities, 15 for postal codes and 25 for
        /// phone numbers.
        /// </summary>
        public string PAYERS_TIN_ { 
            get 
            { 
                return _PAYERS_TIN_?.Truncate(11);
            } 
            set 
            { 
                _PAYERS_TIN_ = value?.Truncate(11); 
            } 
        }

        private string _PAYERS_name1_;
        public string PAYERS_name1_ { 
            get 
            { 
                return _PAYERS_name1_?.Truncate(250);
            } 
            set 
            { 
                _PAYERS_name1_ = value?.Truncate(250); 
            } 
        }

        private string _PAYERS_street_address1_;
        public string PAYERS_street_address1_ { 
            get 
            { 
                return _PAYERS_street_address1_?.Truncate(250);
            } 
            set 
            { 
                _PAYERS_street_address1_ = value?.Truncate(250); 
            } 
        }

        private string _PAYERS_street_address2_;
        public string PAYERS_street_address2_ { 
            get 
            { 
                return _PAYERS_street_address2_?.Truncate(250);
            } 
            set 
            { 
                _PAYERS_street_address2_ = value?.Truncate(250); 
            } 
        }

        private string _PAYERS_city_;
        public string PAYERS_city_ { 
            get 
            { 
                return _PAYERS_city_?.Truncate(60);
            } 
            set 
            { 
                _PAYERS_city_ = value?.Truncate(60); 
            } 
        }

        private string _PAYERS_state_;
        /// <summary>
        /// Besides Truncate(25), the payer state is upper-cased on set and on get. An entry of "ca"
        /// is therefore stored and returned as "CA" and then meets the upper-case code list in
        /// PayerValidation.
        /// </summary>
        public string PAYERS_state_ { 
            get 
            { 
                return _PAYERS_state_?.Truncate(25).ToUpper();
            } 
            set 
            { 
                _PAYERS_state_ = value?.Truncate(25).ToUpper(); 
            } 
        }

        private string _PAYERS_country_;
        /// <summary>
        /// Limit 100. The constructor's "US" default goes through this setter like any other value.
        /// </summary>
        public string PAYERS_country_ { 
            get 
            { 
                return _PAYERS_country_?.Truncate(100);
            } 
            set 
            { 
                _PAYERS_country_ = value?.Truncate(100); 
            } 
        }

        private string _PAYERS_postal_code_;
        /// <summary>
        /// Fifteen characters leave room for the 10-character "12345-6789" form that the ZIP
        /// pattern in PayerValidation accepts.
        /// </summary>
        public string PAYERS_postal_code_ { 
            get 
            { 
                return _PAYERS_postal_code_?.Truncate(15);
            } 
            set 
            { 
                _PAYERS_postal_code_ = value?.Truncate(15); 
            } 
        }

        private string _PAYERS_telephone_number_;
        public string PAYERS_telephone_number_ { 
            get 
            { 
                return _PAYERS_telephone_number_?.Truncate(25);
            } 
            set 
            { 
                _PAYERS_telephone_number_ = value?.Truncate(25); 
            } 
        }

        private string _LENDERS_email_;
        /// <summary>
        /// Although named LENDERS_email_, this is the payer's e-mail: IFireFormPayer.Email,
        /// PayerToField and _payerFields all route to it.
        /// </summary>
        public string LENDERS_email_ { 
            get 
            { 
                return _LENDERS_email_?.Truncate(250);
            } 
            set 
            { 
                _LENDERS_email_ = value?.Truncate(250); 
            } 
        }

        private string _RECIPIENTS_TIN_;
        /// <summary>
        /// Same 11-character limit as the payer TIN.
        /// </summary>
        public string RECIPIENTS_TIN_ { 
            get 
            { 
                return _RECIPIENTS_TIN_?.Truncate(11);
            } 
            set 
            { 
                _RECIPIENTS_TIN_ = value?.Truncate(11); 
            } 
        }

        private string _RECIPIENTS_name1_;
        /// <summary>
        /// RECIPIENTS_name1_ is exposed as IFireFormRecipient.FirstName and RECIPIENTS_name2_ as
        /// LastName. RecipientValidation requires only the second; the first is checked for allowed
        /// characters only when filled.
        /// </summary>
        public string RECIPIENTS_name1_ { 
            get 
            { 
                return _RECIPIENTS_name1_?.Truncate(250);
            } 
            set 
            { 
                _RECIPIENTS_name1_ = value?.Truncate(250); 
            } 
        }

        private string _RECIPIENTS_name2_;
        public string RECIPIENTS_name2_ { 
            get 
            { 
                return _RECIPIENTS_name2_?.Truncate(250);
            } 
            set 
            { 
                _RECIPIENTS_name2_ = value?.Truncate(250); 
            } 
        }

        private string _RECIPIENTS_address1_;
        public string RECIPIENTS_address1_ { 
            get 
            { 
                return _RECIPIENTS_address1_?.Truncate(250);
            } 
            set 
            { 
                _RECIPIENTS_address1_ = value?.Truncate(250); 
            } 
        }

        private string _RECIPIENTS_address2_;
        public string RECIPIENTS_address2_ { 
            get 
            { 
                return _RECIPIENTS_address2_?.Truncate(250);
            } 
            set 
            { 
                _RECIPIENTS_address2_ = value?.Truncate(250); 
            } 
        }

        private string _RECIPIENTS_city_;
        public string RECIPIENTS_city_ { 
            get 
            { 
                return _RECIPIENTS_city_?.Truncate(60);
            } 
            set 
            { 
                _RECIPIENTS_city_ = value?.Truncate(60); 
            } 
        }

        private string _RECIPIENTS_state_;
        /// <summary>
        /// Unlike PAYERS_state_, only Truncate(25) is applied here. The value keeps the caller's
        /// case when RecipientValidation compares it with the upper-case state list.
        /// </summary>
        public string RECIPIENTS_state_ { 
            get 
            { 
                return _RECIPIENTS_state_?.Truncate(25);
            } 
            set 
            { 
                _RECIPIENTS_state_ = value?.Truncate(25); 
            } 
        }

        private string _RECIPIENTS_country_;
        /// <summary>
        /// Limit 100. When filled, RecipientValidation checks it against a fixed list of two-letter
        /// country codes, and the value "US" switches on the state-list and ZIP checks.
        /// </summary>
        public string RECIPIENTS_country_ { 
            get 
            { 
                return _RECIPIENTS_country_?.Truncate(100);
            } 
            set 
            { 
                _RECIPIENTS_country_ = value?.Truncate(100); 
            } 
        }

        private string _RECIPIENTS_ZIP_;
        /// <summary>
        /// Fifteen characters allow both the US ZIP forms and longer foreign postal codes. The ZIP
        /// pattern is applied only when the recipient country is "US".
        /// </summary>
        public string RECIPIENTS_ZIP_ { 
            get 
            { 
                return _RECIPIENTS_ZIP_?.Truncate(15);
            } 
            set 
            { 
                _RECIPIENTS_ZIP_ = value?.Truncate(15); 
            } 
        }

        private string _Recipient_phone_;
        public string Recipient_phone_ { 
            get 
            { 
                return _Recipient_phone_?.Truncate(25);
            } 
            set 
            { 
                _Recipient_phone_ = value?.Truncate(25); 
            } 
        }

        private string _Recipient_email_;
        public string Recipient_email_ { 
            get 
            { 
                return _Recipient_email_?.Truncate(250);
            } 
            set 
            { 
                _Recipient_email_ = value?.Truncate(250); 
            } 
        }

        private string _Applicable_checkbox_;
        /// <summary>
        /// The applicable checkbox is cut to two characters and upper-cased. An entry of "a" is
        /// held as "A" and so passes the later A/B/D/E/X rule, and any non-null value reaches
        /// FormValidation already in upper case.
        /// </summary>
        public string Applicable_checkbox_ { 
            get 
            { 
                return _Applicable_checkbox_?.Truncate(2).ToUpper();
            } 
            set 
            { 
                _Applicable_checkbox_ = value?.Truncate(2).ToUpper(); 
            } 
        }

        private string _Description_property_;
        /// <summary>
        /// Description of property, limited to 39 characters. No rule in FormValidation reads it.
        /// </summary>
        public string Description_property_ { 
            get 
            { 
                return _Description_property_?.Truncate(39);
            } 
            set 
            { 
                _Description_property_ = value?.Truncate(39); 
            } 
        }

        /// <summary>
        /// Dates and amounts are plain auto-properties with no truncation. Null means the box was
        /// left blank, which FormValidation tests through IsEmpty before any format or range check.
        /// </summary>
        public DateTime? Date_acquired_ { get; set; } //Default to null

        public DateTime? Date_sold_ { get; set; } //Default to null

        /// <summary>
        /// Proceeds may be negative: its amount patterns in FormValidation allow a leading minus,
        /// unlike Cost_other_basis_.
        /// </summary>
        public decimal? Proceeds_ { get; set; } //Default to null

        public decimal? Cost_other_basis_ { get; set; } //Default to null

        public decimal? Accrued_market_discount_ { get; set; } //Default to null

        public decimal? Wash_loss_disallowed_ { get; set; } //Default to null

        /// <summary>
        /// Box flags are nullable booleans. The rules test them only through IsTrue, never by
        /// comparing with false or null.
        /// </summary>
        public bool? Short_term_gain_or_loss_ { get; set; } //Default to null

        public bool? Long_term_gain_or_loss_ { get; set; } //Default to null

        public bool? Ordinary_ { get; set; } //Default to null

        public bool? Collectibles_ { get; set; } //Default to null

        public bool? QOF_ { get; set; } //Default to null

        public decimal? Federal_tax_withheld_ { get; set; } //Default to null

        public bool? noncovered_security_ { get; set; } //Default to null

        public bool? Gross_proceeds_ { get; set; } //Default to null

        public bool? Net_proceeds_ { get; set; } //Default to null

        public bool? loss_not_allowed_1d_ { get; set; } //Default to null

        /// <summary>
        /// Boxes 8, 9 and 10 and their total in Aggregate_profit_loss_contracts_ accept a leading
        /// minus in both amount checks.
        /// </summary>
        public decimal? Profit_loss_closed_contracts_ { get; set; } //Default to null

        public decimal? loss_open_contracts_17_ { get; set; } //Default to null

        public decimal? loss_open_contracts_18_ { get; set; } //Default to null

        public decimal? Aggregate_profit_loss_contracts_ { get; set; } //Default to null

        /// <summary>
        /// Together with noncovered_security_, setting this flag requires Cost_other_basis_ to hold
        /// zero or more.
        /// </summary>
        public bool? basis_reported_toIRS_ { get; set; } //Default to null

        public decimal? Bartering_ { get; set; } //Default to null

        private string _State_name1_;
        /// <summary>
        /// State_name1_ keeps two characters and pairs with State_identification_a_ and
        /// State_tax_withheld_a_. A withholding amount in that row requires both of the other two.
        /// </summary>
        public string State_name1_ { 
            get 
            { 
                return _State_name1_?.Truncate(2);
            } 
            set 
            { 
                _State_name1_ = value?.Truncate(2); 
            } 
        }

        private string _State_identification_a_;
        public string State_identification_a_ { 
            get 
            { 
                return _State_identification_a_?.Truncate(20);
            } 
            set 
            { 
                _State_identification_a_ = value?.Truncate(20); 
            } 
        }

        public decimal? State_tax_withheld_a_ { get; set; } //Default to null

        private string _State_name2_;
        /// <summary>
        /// Second state row, tied to State_identification_b_ and State_tax_withheld_b_ by the same
        /// rule as the first row.
        /// </summary>
        public string State_name2_ { 
            get 
            { 
                return _State_name2_?.Truncate(2);
            } 
            set 
            { 
                _State_name2_ = value?.Truncate(2); 
            } 
        }

        private string _State_identification_b_;
        public string State_identification_b_ { 
            get 
            { 
                return _State_identification_b_?.Truncate(20);
            } 
            set 
            { 
                _State_identification_b_ = value?.Truncate(20); 
            } 
        }

        public decimal? State_tax_withheld_b_ { get; set; } //Default to null

        private string _Account_number_;
        /// <summary>
        /// Account number is required only when FATCA_filiing_requirement_ is true.
        /// </summary>
        public string Account_number_ { 
            get 
            { 
                return _Account_number_?.Truncate(20);
            } 
            set 
            { 
                _Account_number_ = value?.Truncate(20); 
            } 
        }

        private string _CUSIP_number_;
        /// <summary>
        /// CUSIP number, limited to 13 characters.
        /// </summary>
        public string CUSIP_number_ { 
            get 
            { 
                return _CUSIP_number_?.Truncate(13);
            } 
            set 
            { 
                _CUSIP_number_ = value?.Truncate(13); 
            } 
        }

        public bool? FATCA_filiing_requirement_ { get; set; } //Default to null

        /// <summary>
        /// A C# identifier cannot start with a digit, hence the leading underscore. ToFieldData
        /// exports it without the underscore as "2nd_TIN_not_#".
        /// </summary>
        public bool? _2nd_TIN_not_ { get; set; } //Default to null

        public bool? CORRECTED_ { get; set; } //Default to null

        public bool? VOID_ { get; set; } //Default to null

        /// <summary>
        /// Read-only line composed on each read from the already truncated and upper-cased payer
        /// values. How the four parts are joined is decided by CityStateZipCountryFormatter.Format.
        /// </summary>
        public string PAYERS_city_state_country_zip_ {
            get {  
                var formatter = new FireFormInterfaces.Forms2023.CityStateZipCountryFormatter();
                formatter.City = PAYERS_city_;
                formatter.State = PAYERS_state_;
                formatter.Zip = PAYERS_postal_code_;
                formatter.Country = PAYERS_country_;
                return formatter.Format();
            }
        }

        /// <summary>
        /// Recipient version of the composed line, with RECIPIENTS_ZIP_ supplied as the formatter's
        /// Zip.
        /// </summary>
        public string RECIPIENTS_city_state_country_zip_ {
            get {  
                var formatter = new FireFormInterfaces.Forms2023.CityStateZipCountryFormatter();
                formatter.City = RECIPIENTS_city_;
                formatter.State = RECIPIENTS_state_;
                formatter.Zip = RECIPIENTS_ZIP_;
                formatter.Country = RECIPIENTS_country_;
                return formatter.Format();
            }
        }

        /// <summary>
        /// These explicit IFireFormPayer members forward to this form's own properties. Writes made
        /// through the interface therefore still pass through the same truncation and upper-casing.
        /// </summary>
        string IFireFormPayer.TinNumber { get => PAYERS_TIN_; set => PAYERS_TIN_ = value; }
        string IFireFormPayer.Name { get => this.PAYERS_name1_; set => PAYERS_name1_ = value; }
        string IFireFormPayer.StreetAddress { get => this.PAYERS_street_address1_; set => PAYERS_street_address1_ = value; }
        string IFireFormPayer.StreetAddress2 { get => this.PAYERS_street_address2_; set => PAYERS_street_address2_ = value; }
        string IFireFormPayer.City { get => this.PAYERS_city_; set => PAYERS_city_ = value; }
        string IFireFormPayer.State { get => this.PAYERS_state_; set => PAYERS_state_ = value; }
        string IFireFormPayer.Country { get => this.PAYERS_country_; set => PAYERS_country_ = value; }
        string IFireFormPayer.PostalCode { get => this.PAYERS_postal_code_; set => PAYERS_postal_code_ = value; }
        string IFireFormPayer.PhoneNumber { get => this.PAYERS_telephone_number_; set => PAYERS_telephone_number_ = value; }
        /// <summary>
        /// The interface's Email maps to LENDERS_email_, the only payer member whose property name
        /// does not start with PAYERS_.
        /// </summary>
        string IFireFormPayer.Email { get => this.LENDERS_email_; set => LENDERS_email_ = value; }

        /// <summary>
        /// Explicit recipient members. FirstName and LastName map to RECIPIENTS_name1_ and
        /// RECIPIENTS_name2_.
        /// </summary>
        string IFireFormRecipient.TinNumber { get => RECIPIENTS_TIN_; set => RECIPIENTS_TIN_ = value; }
        string IFireFormRecipient.FirstName { get => this.RECIPIENTS_name1_; set => RECIPIENTS_name1_ = value; }
        string IFireFormRecipient.LastName { get => this.RECIPIENTS_name2_; set => RECIPIENTS_name2_ = value; }
        string IFireFormRecipient.StreetAddress1 { get => this.RECIPIENTS_address1_; set => RECIPIENTS_address1_ = value; }
        string IFireFormRecipient.StreetAddress2 { get => this.RECIPIENTS_address2_; set => RECIPIENTS_address2_ = value; }
        string IFireFormRecipient.City { get => this.RECIPIENTS_city_; set => RECIPIENTS_city_ = value; }
        string IFireFormRecipient.State { get => this.RECIPIENTS_state_; set => RECIPIENTS_state_ = value; }
        string IFireFormRecipient.Country { get => this.RECIPIENTS_country_; set => RECIPIENTS_country_ = value; }
        string IFireFormRecipient.PostalCode { get => this.RECIPIENTS_ZIP_; set => RECIPIENTS_ZIP_ = value; }
        string IFireFormRecipient.PhoneNumber { get => this.Recipient_phone_; set => Recipient_phone_ = value; }
        string IFireFormRecipient.Email { get => this.Recipient_email_; set => Recipient_email_ = value; }
        /// <summary>
        /// The form has no middle name or suffix fields, so these always read "" and silently
        /// discard writes. RecipientValidation still runs its checks on them.
        /// </summary>
        string IFireFormRecipient.MiddleName { get => ""; set { } }
        string IFireFormRecipient.Suffix { get => ""; set { } }

        /// <summary>
        /// Turns an IFireFormPayer member name into the matching property name of this class. Payer
        /// errors are then keyed by the same names that fill _payerFields and appear in the
        /// Validate summary; for example, nameof(IFireFormPayer.Email) becomes "LENDERS_email_".
        /// </summary>
        string PayerToField(string payerFieldName)
        {
            switch (payerFieldName)
            {
                case nameof(IFireFormPayer.TinNumber):
                    return nameof(this.PAYERS_TIN_);
                case nameof(IFireFormPayer.Name):
                    return nameof(this.PAYERS_name1_);
                case nameof(IFireFormPayer.StreetAddress):
                    return nameof(this.PAYERS_street_address1_);
                case nameof(IFireFormPayer.StreetAddress2):
                    return nameof(this.PAYERS_street_address2_);
                case nameof(IFireFormPayer.City):
                    return nameof(this.PAYERS_city_);
                case nameof(IFireFormPayer.State):
                    return nameof(this.PAYERS_state_);
                case nameof(IFireFormPayer.Country):
                    return nameof(this.PAYERS_country_);
                case nameof(IFireFormPayer.PostalCode):
                    return nameof(this.PAYERS_postal_code_);
                case nameof(IFireFormPayer.PhoneNumber):
                    return nameof(this.PAYERS_telephone_number_);
                case nameof(IFireFormPayer.Email):
                    return nameof(this.LENDERS_email_);
            }
            // Any name without a case falls through to an empty field key.
            return "";
        }

        /// <summary>
        /// Recipient counterpart of PayerToField. MiddleName and Suffix have no case here, so any
        /// result for them lands under the empty field name. That name is in neither field set, so
        /// it leaves isRecipientValid untouched.
        /// </summary>
        string RecipientToField(string recipientFieldName)
        {
            switch (recipientFieldName)
            {
                case nameof(IFireFormRecipient.TinNumber):
                    return nameof(this.RECIPIENTS_TIN_);
                case nameof(IFireFormRecipient.FirstName):
                    return nameof(this.RECIPIENTS_name1_);
                case nameof(IFireFormRecipient.LastName):
                    return nameof(this.RECIPIENTS_name2_);
                case nameof(IFireFormRecipient.StreetAddress1):
                    return nameof(this.RECIPIENTS_address1_);
                case nameof(IFireFormRecipient.StreetAddress2):
                    return nameof(this.RECIPIENTS_address2_);
                case nameof(IFireFormRecipient.City):
                    return nameof(this.RECIPIENTS_city_);
                case nameof(IFireFormRecipient.State):
                    return nameof(this.RECIPIENTS_state_);
                case nameof(IFireFormRecipient.Country):
                    return nameof(this.RECIPIENTS_country_);
                case nameof(IFireFormRecipient.PostalCode):
                    return nameof(this.RECIPIENTS_ZIP_);
                case nameof(IFireFormRecipient.PhoneNumber):
                    return nameof(this.Recipient_phone_);
                case nameof(IFireFormRecipient.Email):
                    return nameof(this.Recipient_email_);
            }
            return "";
        }


        /// <summary>
        /// Runs all rule groups and turns the failures into one summary string. The result carries
        /// Id, a flag that is true only when no failing result was recorded, and text shaped like a
        /// JSON object. That text holds one entry per failing field, then isPayerValid and
        /// isRecipientValid entries when those sides failed, then a "form" entry listing every
        /// distinct message. _formErrors is shared by every rule, so only this method should start
        /// a run.
        /// </summary>
        public ValidationResult Validate()
        {
            // Clearing first makes each call report only the current values. Without it, results
            // from earlier calls would pile up and keep the form invalid after the data was
            // corrected.
            _formErrors.Clear();
            // Registers the payer property names that the grouping loop checks. These are exactly
            // the names PayerToField returns.
            _payerFields.Add(nameof(this.PAYERS_TIN_));

            _payerFields.Add(nameof(this.PAYERS_name1_));

            _payerFields.Add(nameof(this.PAYERS_street_address1_));

            _payerFields.Add(nameof(this.PAYERS_street_address2_));

            _payerFields.Add(nameof(this.PAYERS_city_));

            _payerFields.Add(nameof(this.PAYERS_state_));

            _payerFields.Add(nameof(this.PAYERS_country_));

            _payerFields.Add(nameof(this.PAYERS_postal_code_));

            _payerFields.Add(nameof(this.PAYERS_telephone_number_));

            _payerFields.Add(nameof(this.LENDERS_email_));


            // Registers the recipient property names, matching what RecipientToField returns for
            // its eleven cases.
            _recipientFields.Add(nameof(this.RECIPIENTS_TIN_));

            _recipientFields.Add(nameof(this.RECIPIENTS_name1_));

            _recipientFields.Add(nameof(this.RECIPIENTS_name2_));

            _recipientFields.Add(nameof(this.RECIPIENTS_address1_));

            _recipientFields.Add(nameof(this.RECIPIENTS_address2_));

            _recipientFields.Add(nameof(this.RECIPIENTS_city_));

            _recipientFields.Add(nameof(this.RECIPIENTS_state_));

            _recipientFields.Add(nameof(this.RECIPIENTS_country_));

            _recipientFields.Add(nameof(this.RECIPIENTS_ZIP_));

            _recipientFields.Add(nameof(this.Recipient_phone_));

            _recipientFields.Add(nameof(this.Recipient_email_));



            // Both type tests succeed for this class, so the payer and recipient rules always run
            // before the form rules.
            if (this is IFireFormPayer payer)
            {
                PayerValidation(payer);
            }
            if (this is IFireFormRecipient recipient)
            {
                RecipientValidation(recipient);
            }
            // Form-specific box rules run last. Order affects the order of fields in the summary
            // and of messages within a field, because GroupBy keeps first-appearance order.
            FormValidation();
            // The flags start true and only ever turn false. overAllIsFormValid turns false as
            // soon as any failing field group exists.
            bool overAllIsFormValid = true;
            bool payerIsValid = true;
            bool recipientIsValid = true;
            List<string> errorJson = new List<string>();
            // Collects each distinct message across all fields for the trailing "form" entry. The
            // HashSet drops repeats such as "This field is required.", which several fields can
            // raise.
            HashSet<string> combinedMessages = new HashSet<string>();
            // Keeps only failing results and groups them by field name, so a field with two
            // failures yields one group holding both. For example, if Proceeds_,
            // Cost_other_basis_, Wash_loss_disallowed_ and Aggregate_profit_loss_contracts_ are
            // all blank, each of the four gets a group containing the at-least-one-amount message.
            IEnumerable<ValidatorGroup<string, List<ValidatorResult>>> errors = _formErrors.Where(q => !q.IsValid).GroupBy(q => q.Field, (key, g) =>
                new ValidatorGroup<string, List<ValidatorResult>>(key, g.ToList()));

            foreach (var val in errors)
            {
                overAllIsFormValid = false;
                List<string> distinctMessages = new List<string>();
                // Distinct relies on ValidatorResult's own equality. The Contains check below
                // still keeps each message only once per field.
                foreach (var aValidator in val.validators.Distinct())
                {
                    if (!distinctMessages.Contains(aValidator.Message))
                    {
                        distinctMessages.Add(aValidator.Message);
                    }
                    combinedMessages.Add(aValidator.Message);
                }
                // Messages of one field are joined with "|", for example "Please enter a valid
                // amount.|You can only enter up to 12 numeric characters in Box 1d." when both
                // Proceeds_ checks fail.
                string message = string.Join("|", distinctMessages);
                // A field can belong to the payer set, the recipient set or neither. Box fields
                // such as Proceeds_ affect only the overall flag and their own entry.
                if (_payerFields.Contains(val.field))
                {
                    payerIsValid = false;
                }
                if (_recipientFields.Contains(val.field))
                {
                    recipientIsValid = false;
                }
                // Each entry is written as "field":"messages" by plain string formatting. Quotes
                // inside a message are not escaped.
                errorJson.Add(string.Format("\"{0}\":\"{1}\"", val.field, message));
            }
            // The two side flags are added after all field entries and only when false. A valid
            // side adds nothing rather than a "true" entry.
            if (!payerIsValid)
            {
                errorJson.Add(string.Format("\"{0}\":\"{1}\"", "isPayerValid", "false"));
            }
            if (!recipientIsValid)
            {
                errorJson.Add(string.Format("\"{0}\":\"{1}\"", "isRecipientValid", "false"));
            }
            // Joins every distinct message from all fields. The "form" entry is added only when at
            // least one message exists.
            string combinedErrors = string.Join("|", combinedMessages);
            if (combinedErrors.Length > 0)
            {
                errorJson.Add(string.Format("\"{0}\":\"{1}\"", "form", combinedErrors));
            }
            // Wraps the entries in braces. With no errors the summary is "{  }" and the flag stays
            // true. If only the payer TIN were blank, the summary would be { "PAYERS_TIN_":"This
            // field is required.", "isPayerValid":"false", "form":"This field is required." }.
            string summary = $"{{ {string.Join(", ", errorJson)} }}";
            // Id is whatever the caller set, so an unsaved record reports its default value.
            return new ValidationResult(Id, overAllIsFormValid, summary);
        }


        /// <summary>
        /// Applies the 1099-B box rules, each through ValidateTrue with a condition that is true
        /// when the rule is broken. In order: amount format, 12-digit length, at least one of boxes
        /// 1d/1e/1g/11, and date range. Then the cross-box rules: FATCA needs an account number;
        /// box 7 needs Proceeds above zero; boxes 5 and 12 together need Cost at zero or more; box
        /// 11 is compared with boxes 8–10; boxes 8–11 exclude the other boxes; state withholding
        /// needs state and ID; Ordinary needs exactly one term; short and long term exclude each
        /// other, as do gross and net; the applicable checkbox must be A/B/D/E/X; Collectibles and
        /// QOF need proceeds; QOF needs a sale date.
        /// </summary>
        private void FormValidation()
        {
            //c_2437

            ValidateTrue(!Proceeds_.IsEmpty() && !Proceeds_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Proceeds_));

            // Cost basis has no minus in its pattern, so a negative value fails. The \.? lets a
            // 1–2 digit tail follow with or without a point, so "150.5" and "150" match while
            // "150.555" does not.
            ValidateTrue(!Cost_other_basis_.IsEmpty() && !Cost_other_basis_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Cost_other_basis_));

            // Same unsigned pattern. Each format check fires only on a non-empty value, so a blank
            // box is left to the presence rules.
            ValidateTrue(!Accrued_market_discount_.IsEmpty() && !Accrued_market_discount_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Accrued_market_discount_));

            // Wash sale loss disallowed uses the unsigned pattern as well.
            ValidateTrue(!Wash_loss_disallowed_.IsEmpty() && !Wash_loss_disallowed_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Wash_loss_disallowed_));

            // Federal tax withheld uses the unsigned pattern, so a negative withholding is
            // reported as an invalid amount.
            ValidateTrue(!Federal_tax_withheld_.IsEmpty() && !Federal_tax_withheld_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Federal_tax_withheld_));

            // Box 8 starts its pattern with -?, so a loss such as -1200.50 is accepted.
            ValidateTrue(!Profit_loss_closed_contracts_.IsEmpty() && !Profit_loss_closed_contracts_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Profit_loss_closed_contracts_));

            // Same signed pattern as box 8.
            ValidateTrue(!loss_open_contracts_17_.IsEmpty() && !loss_open_contracts_17_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.loss_open_contracts_17_));

            // Same signed pattern as box 8.
            ValidateTrue(!loss_open_contracts_18_.IsEmpty() && !loss_open_contracts_18_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.loss_open_contracts_18_));

            // Box 11 is signed as well. A later rule compares it with boxes 8, 9 and 10 through
            // IsGreaterThan and IsLessThan and attaches that error to all four fields.
            ValidateTrue(!Aggregate_profit_loss_contracts_.IsEmpty() && !Aggregate_profit_loss_contracts_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Aggregate_profit_loss_contracts_));

            // Bartering uses the unsigned pattern.
            ValidateTrue(!Bartering_.IsEmpty() && !Bartering_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.Bartering_));

            // State withholding uses \. instead of \.?, so any fraction needs a literal point:
            // "12.5" and "125" match, while "12,5" does not.
            ValidateTrue(!State_tax_withheld_a_.IsEmpty() && !State_tax_withheld_a_.IsMatch(@"^\d+(\.\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.State_tax_withheld_a_));

            // Second state row, with the same pattern as the first.
            ValidateTrue(!State_tax_withheld_b_.IsEmpty() && !State_tax_withheld_b_.IsMatch(@"^\d+(\.\d{1,2})?$"), "Please enter a valid amount.",
                nameof(this.State_tax_withheld_b_));

            //c_2446

            ValidateTrue(!(Proceeds_.IsEmpty() || Proceeds_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 1d.",
                nameof(this.Proceeds_));

            // Length rule: up to 10 whole digits, optionally followed by a point and 1–2 decimals,
            // so 12 digits at most. A value with 11 whole digits fails. The condition negates
            // IsEmpty || IsMatch, so a blank value never fails here.
            ValidateTrue(!(Cost_other_basis_.IsEmpty() || Cost_other_basis_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 1e.",
                nameof(this.Cost_other_basis_));

            // Box 1f length, unsigned.
            ValidateTrue(!(Accrued_market_discount_.IsEmpty() || Accrued_market_discount_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 1f.",
                nameof(this.Accrued_market_discount_));

            // Box 1g length, unsigned.
            ValidateTrue(!(Wash_loss_disallowed_.IsEmpty() || Wash_loss_disallowed_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 1g.",
                nameof(this.Wash_loss_disallowed_));

            // Box 4 length, unsigned.
            ValidateTrue(!(Federal_tax_withheld_.IsEmpty() || Federal_tax_withheld_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 4.",
                nameof(this.Federal_tax_withheld_));

            // Signed variant for box 8: -? comes before the group, so -1234567890.99 is the widest
            // value accepted.
            ValidateTrue(!(Profit_loss_closed_contracts_.IsEmpty() || Profit_loss_closed_contracts_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 8.",
                nameof(this.Profit_loss_closed_contracts_));

            // Box 9 length, signed.
            ValidateTrue(!(loss_open_contracts_17_.IsEmpty() || loss_open_contracts_17_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 9.",
                nameof(this.loss_open_contracts_17_));

            // Box 10 length, signed.
            ValidateTrue(!(loss_open_contracts_18_.IsEmpty() || loss_open_contracts_18_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 10.",
                nameof(this.loss_open_contracts_18_));

            // Box 11 length, signed, matching its earlier format rule.
            ValidateTrue(!(Aggregate_profit_loss_contracts_.IsEmpty() || Aggregate_profit_loss_contracts_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 11.",
                nameof(this.Aggregate_profit_loss_contracts_));

            // Box 13 length, unsigned.
            ValidateTrue(!(Bartering_.IsEmpty() || Bartering_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 13.",
                nameof(this.Bartering_));

            // Both state withholding amounts name "Box 16" in their message. Validate's HashSet
            // therefore lists that message only once under "form" even when both rows fail.
            ValidateTrue(!(State_tax_withheld_a_.IsEmpty() || State_tax_withheld_a_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 16.",
                nameof(this.State_tax_withheld_a_));

            // Second state row; same message and pattern as the first.
            ValidateTrue(!(State_tax_withheld_b_.IsEmpty() || State_tax_withheld_b_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$")), "You can only enter up to 12 numeric characters in Box 16.",
                nameof(this.State_tax_withheld_b_));



            //c_2419
        
            ValidateTrue(
                (Proceeds_.IsEmpty() && Cost_other_basis_.IsEmpty()
                && Wash_loss_disallowed_.IsEmpty() && Aggregate_profit_loss_contracts_.IsEmpty()),
                "There must be an amount in at least one of these Boxes: 1d, 1e, 1g, or 11.",
                            nameof(this.Proceeds_), nameof(this.Cost_other_basis_), nameof(this.Wash_loss_disallowed_), nameof(this.Aggregate_profit_loss_contracts_));

            // Dates are checked only when filled, and IsBetween receives its bounds as
            // month/day/year strings. The preceding presence rule fires only when Proceeds_,
            // Cost_other_basis_, Wash_loss_disallowed_ and Aggregate_profit_loss_contracts_ are
            // all empty, and it puts its message on each of the four.
            ValidateTrue(!Date_acquired_.IsEmpty() && !Date_acquired_.IsBetween("01/01/1800", "12/31/2023"), "Date in Box 1b must be between 1/1/1800 and 12/31/2023.",
                                        nameof(this.Date_acquired_));

            // Box 1c uses the same range. The boxes 8–11 rule that follows fires when any of those
            // four boxes has a value and either one of boxes 1b–3, 5–7 or 12–13 is filled or set,
            // or the applicable checkbox holds a value. Setting Ordinary with both short and long
            // term raises both the Ordinary message and the short/long message on those two flags.
            ValidateTrue(!Date_sold_.IsEmpty() && !Date_sold_.IsBetween("01/01/1800", "12/31/2023"), "Date in Box 1c must be between 1/1/1800 and 12/31/2023.",
                                        nameof(this.Date_sold_));


            //c_2420

            ValidateTrue(FATCA_filiing_requirement_.IsTrue() &&  Account_number_.IsEmpty(),
                "Account Number is required if FATCA Filing Requirement box is True.",
                nameof(this.FATCA_filiing_requirement_)
                , nameof(this.Account_number_));

            //c_2421

            ValidateTrue((loss_not_allowed_1d_.IsTrue() && (Proceeds_.IsZero() || Proceeds_.IsLessThan(0))),
                "A value greater than zero is required in Box 1d when Box 7 is checked.",
                nameof(this.loss_not_allowed_1d_)
                ,nameof(this.Proceeds_)
                );

            //c_2422

            ValidateTrue(((Cost_other_basis_.IsEmpty() || Cost_other_basis_.IsLessThan(0)) && basis_reported_toIRS_.IsTrue() && noncovered_security_.IsTrue()),
                "If Box 12 and Box 5 are True, then Box 1e must have a value of zero or greater.",
                  nameof(this.Cost_other_basis_)
                , nameof(this.basis_reported_toIRS_)
                , nameof(this.noncovered_security_)

                );

            //c_2436

            ValidateTrue((Aggregate_profit_loss_contracts_.IsGreaterThan(Profit_loss_closed_contracts_, loss_open_contracts_17_, loss_open_contracts_18_) ||
                Aggregate_profit_loss_contracts_.IsLessThan(Profit_loss_closed_contracts_, loss_open_contracts_17_, loss_open_contracts_18_)),
                "Box 11 must be equal to the total of Boxes 8, 9, and 10.",
                nameof(this.Aggregate_profit_loss_contracts_)
                , nameof(this.Profit_loss_closed_contracts_)
                , nameof(this.loss_open_contracts_17_)
                , nameof(this.loss_open_contracts_18_));


            //c_2438

            ValidateTrue(
                ((!Profit_loss_closed_contracts_.IsEmpty() || !loss_open_contracts_17_.IsEmpty() || !loss_open_contracts_18_.IsEmpty() || !Aggregate_profit_loss_contracts_.IsEmpty())
                && (!(Date_acquired_.IsEmpty() && Date_sold_.IsEmpty() && Proceeds_.IsEmpty() && Cost_other_basis_.IsEmpty() && Accrued_market_discount_.IsEmpty() && Wash_loss_disallowed_.IsEmpty()
                && !Short_term_gain_or_loss_.IsTrue() && !Long_term_gain_or_loss_.IsTrue() && !Ordinary_.IsTrue() && !Collectibles_.IsTrue() && !QOF_.IsTrue()
                && !noncovered_security_.IsTrue() && !Gross_proceeds_.IsTrue() && !Net_proceeds_.IsTrue() && !loss_not_allowed_1d_.IsTrue()
                && !basis_reported_toIRS_.IsTrue() && Bartering_.IsEmpty()) || !Applicable_checkbox_.IsEmpty())),


                    "If Boxes 8, 9, 10, or 11 are completed, then Boxes 1b-3, 5-7, 12-13, and “Applicable checkbox on Form 8949” should not be used.  ",
                    nameof(this.Profit_loss_closed_contracts_)
            , nameof(this.loss_open_contracts_17_)
            , nameof(this.loss_open_contracts_18_)
            , nameof(this.Aggregate_profit_loss_contracts_)
                    , nameof(this.Date_acquired_)
            , nameof(this.Date_sold_)
            , nameof(this.Proceeds_)
            , nameof(this.Cost_other_basis_)
            , nameof(this.Accrued_market_discount_)
            , nameof(this.Wash_loss_disallowed_)
            , nameof(this.Short_term_gain_or_loss_)
            , nameof(this.Long_term_gain_or_loss_)
            , nameof(this.Ordinary_)
            , nameof(this.Collectibles_)
            , nameof(this.QOF_)
            , nameof(this.noncovered_security_)
            , nameof(this.Gross_proceeds_)
            , nameof(this.Net_proceeds_)
            , nameof(this.loss_not_allowed_1d_)
            , nameof(this.basis_reported_toIRS_)
            , nameof(this.Bartering_)
            , nameof(this.Applicable_checkbox_)

                    );

            //c_2439

            ValidateTrue(!State_tax_withheld_a_.IsEmpty() && (State_name1_.IsEmpty() || State_identification_a_.IsEmpty()),
                "You must enter values in Boxes 14 and 15 when Box 16 is filled out.",
                nameof(this.State_tax_withheld_a_)
            , nameof(this.State_name1_)
            , nameof(this.State_identification_a_)
                );


            //c_2440

            ValidateTrue(!State_tax_withheld_b_.IsEmpty() && (State_name2_.IsEmpty() || State_identification_b_.IsEmpty()),
                "You must enter values in Boxes 14 and 15 when Box 16 is filled out.",
                nameof(this.State_tax_withheld_b_)
            , nameof(this.State_name2_)
            , nameof(this.State_identification_b_)
                 );


            //c_2441

            ValidateTrue(Ordinary_.IsTrue() &&
                                (!(Short_term_gain_or_loss_.IsTrue() || Long_term_gain_or_loss_.IsTrue()) || 
                                (Short_term_gain_or_loss_.IsTrue() && Long_term_gain_or_loss_.IsTrue())),
                "If “Ordinary” in Box 2 is True, then you must have either “Short-term gain or loss” or “Long-term gain or loss” as True but not both.",
                 nameof(this.Ordinary_)
            , nameof(this.Short_term_gain_or_loss_)
            , nameof(this.Long_term_gain_or_loss_)
                );

            //c_2442

            ValidateTrue(Short_term_gain_or_loss_.IsTrue() && Long_term_gain_or_loss_.IsTrue(),
                "Both “Short-term gain or loss” and “Long-term gain or loss” are True; please only have one as True.",
                 nameof(this.Short_term_gain_or_loss_)
                 , nameof(this.Long_term_gain_or_loss_)
                );


            //c_2443

            ValidateTrue(Gross_proceeds_.IsTrue() && Net_proceeds_.IsTrue(),
                "Both “Gross proceeds” and “Net proceeds” are True; only one can be True.",
                 nameof(this.Gross_proceeds_)
                 , nameof(this.Net_proceeds_)
                 );


            //c_2446

            ValidateTrue(!Applicable_checkbox_.IsEmpty() && 
                                !(Applicable_checkbox_.IsEqual("A") || Applicable_checkbox_.IsEqual("B") || Applicable_checkbox_.IsEqual("D")
                                || Applicable_checkbox_.IsEqual("E") || Applicable_checkbox_.IsEqual("X")), 
                "Only values A, B, D, E, or X allowed in the 'Applicable checkbox on Form 8949' field.",
                 nameof(this.Applicable_checkbox_)

                );
            //c_2461
            ValidateTrue(Collectibles_.IsTrue()  && Proceeds_.IsEmpty(),
                                "Box 1d (Proceeds) is required when Collectibles is True in Box 3.",
                nameof(this.Collectibles_)
                , nameof(this.Proceeds_)
                );

            //c_2462
            ValidateTrue(QOF_.IsTrue()  && Date_sold_.IsEmpty(),
                                "Box 1c (Date sold or disposed) is required when QOF is True in Box 3.",
                nameof(this.QOF_)
                , nameof(this.Date_sold_)
                );

            //c_2463
            ValidateTrue(QOF_.IsTrue()  && Proceeds_.IsEmpty(),
                                "Box 1d (Proceeds) is required when QOF is True in Box 3.",
                nameof(this.QOF_)
                , nameof(this.Proceeds_)
                );




        }


        /// <summary>
        /// Payer rules read values through the IFireFormPayer view and key each error with
        /// PayerToField, so messages land on this form's property names. For each field the
        /// required check comes first, and format checks run only on non-empty values, so a blank
        /// field gets one message, not two. Country must be exactly "US" and state a code from the
        /// fixed list. Name and city allow letters, digits, space, comma, period, ampersand,
        /// apostrophe and hyphen. A street address made only of zeros after Trim, such as "000", is
        /// rejected. Phone accepts forms like "(123) 456-7890" or "1234567890".
        /// </summary>
        private void PayerValidation(IFireFormPayer payer)
        {
            //c_2 
            ValidateTrue(
                payer.TinNumber.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.TinNumber)));
            //c_9
            ValidateTrue(
                payer.Name.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.Name)));
            //c_10
            ValidateTrue(
                !payer.Name.IsEmpty() && !payer.Name.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Payer name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand."
                , PayerToField(nameof(IFireFormPayer.Name)));
            //c_15
            ValidateTrue(
                payer.StreetAddress.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.StreetAddress)));
            //c_17
            ValidateTrue(
                !payer.StreetAddress.IsEmpty() && payer.StreetAddress.Trim().IsMatch("^[0]+$"),
                "Please enter a valid Address.", PayerToField(nameof(IFireFormPayer.StreetAddress)));
            //c_25
            ValidateTrue(
                payer.Country.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.Country)));
            //c_26
            ValidateTrue(
                !payer.Country.IsEmpty() && !payer.Country.IsMatch(@"^(US)$"),
                "Only US is accepted for Payer country.", PayerToField(nameof(IFireFormPayer.Country)));
            //c_19
            ValidateTrue(
                payer.State.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.State)));
            //c_20
            ValidateTrue(
                !payer.State.IsEmpty() && !payer.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"),
                "Please enter a valid state code.", PayerToField(nameof(IFireFormPayer.State)));
            //c_18
            ValidateTrue(
                payer.City.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.City)));
            //c_21
            ValidateTrue(
                !payer.City.IsEmpty() && !payer.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                "Please enter a valid City.", PayerToField(nameof(IFireFormPayer.City)));
            //c_22
            ValidateTrue(
                payer.PostalCode.IsEmpty(),
                "This field is required.", PayerToField(nameof(IFireFormPayer.PostalCode)));
            //c_23
            if (!(this is FireFormInterfaces.Forms2023.I_1042_S))
            {
                // A ZIP must be 5 digits, 9 digits, or 5 and 4 digits joined by a hyphen: "12345",
                // "123456789" and "12345-6789" pass, "1234" fails. This check is skipped when the
                // object also implements I_1042_S.
                ValidateTrue(
                !payer.PostalCode.IsEmpty() && !payer.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"),
                "Please enter a valid ZIP code.", PayerToField(nameof(IFireFormPayer.PostalCode)));

            }
            //c_24
            ValidateTrue(
                !payer.PhoneNumber.IsEmpty() && !payer.PhoneNumber.IsMatch(@"^\(?\d{3}\)?-? *\d{3}-? *-?\d{4}$"),
                "Please enter a valid phone number.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
            //c_8
            ValidateTrue(
                 !payer.Email.IsEmpty() && !payer.Email.IsMatch(@"^.+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$"),
                 "Please enter a valid email.",PayerToField(nameof(IFireFormPayer.Email)));
        }

        /// <summary>
        /// Recipient rules mirror the payer ones, with these differences. Country is checked
        /// against a fixed list of two-letter country codes rather than US only, and the state list
        /// applies only when country equals "US". Last name is required while first name is only
        /// pattern-checked. Middle name must be letters only and suffix follows the name
        /// characters, though this form always supplies "" for both. E-mail, for recipient and
        /// payer alike, needs text before an @, then letters, digits or hyphens, a point, and more
        /// of those or points.
        /// </summary>
        private void RecipientValidation(IFireFormRecipient recipient)
        {
            //c_35
            //c_348
            if (!(this is FireFormInterfaces.Forms2023.I_1095_B))
            {
                // TIN is required unless the object also implements I_1095_B.
                ValidateTrue(
                recipient.TinNumber.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.TinNumber)));
            }
            //c_36
            ValidateTrue(
                !recipient.FirstName.IsEmpty() && !recipient.FirstName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                "Recipient first name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(IFireFormRecipient.FirstName)));
            //c_37
            ValidateTrue(
                recipient.LastName.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.LastName)));
            //c_38
            ValidateTrue(
                !recipient.LastName.IsEmpty() && !recipient.LastName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                "Recipient last name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(IFireFormRecipient.LastName)));
            //c_39
            ValidateTrue(
                !recipient.MiddleName.IsEmpty() && !recipient.MiddleName.IsMatch(@"^[a-zA-Z]*$|^$"),
                "Recipient's Middle Initial may only contain 1 alpha character.", RecipientToField(nameof(IFireFormRecipient.MiddleName)));
            //c_40
            ValidateTrue(
                !recipient.Suffix.IsEmpty() && !recipient.Suffix.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                "Recipient suffix may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(IFireFormRecipient.Suffix)));
            //c_41
            ValidateTrue(
                recipient.StreetAddress1.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.StreetAddress1)));
            //c_42
            ValidateTrue(
                !recipient.StreetAddress1.IsEmpty() && recipient.StreetAddress1.Trim().IsMatch("^[0]+$"),
                "Please enter a valid Address.", RecipientToField(nameof(IFireFormRecipient.StreetAddress1)));
            //c_44
            ValidateTrue(
                recipient.Country.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.Country)));
            //c_46
            ValidateTrue(
                !recipient.Country.IsEmpty() && !recipient.Country.IsMatch(@"^(AF|AX|AL|AG|AQ|AN|AO|AV|AY|AC|AR|AM|AA|AT|AS|AU|AJ|BF|BA|FQ|BG|BB|BO|BE|BH|BN|BD|BT|BL|BK|BC|BV|BR|IO|VI|BX|BU|UV|BM|BY|CB|CM|CA|CV|CJ|CT|CD|CI|CH|KT|IP|CK|CO|CN|CF|CG|CW|CR|CS|IV|HR|CU|UC|CY|EZ|DA|DX|DJ|DO|DR|TT|EC|EG|ES|EK|ER|EN|ET|FK|FO|FM|FJ|FI|FR|FP|FS|GB|GA|GG|GM|GH|GI|GR|GL|GJ|GQ|GT|GK|GV|PU|GY|HA|HM|VT|HO|HK|HQ|HU|IC|IN|ID|IR|IZ|EI|IS|IT|JM|JN|JA|DQ|JE|JQ|JO|KZ|KE|KQ|KR|KN|KS|KV|KU|KG|LA|LG|LE|LT|LI|LY|LS|LH|LU|MC|MK|MA|MI|MY|MV|ML|MT|IM|RM|MR|MP|MF|MX|MQ|MD|MN|MG|MJ|MH|MO|MZ|WA|NR|BQ|NP|NL|NC|NZ|NU|NG|NI|NE|NF|CQ|NO|MU|OC|PK|PS|LQ|PM|PP|PF|PA|PE|RP|PC|PL|PO|RQ|QA|RO|RS|RW|TB|RN|WS|SM|TP|SA|SG|RI|SE|SL|SN|NN|LO|SI|BP|SO|SF|SX|SP|PG|CE|SH|SC|ST|SB|VC|SU|NS|SV|WZ|SW|SZ|SY|TW|TI|TZ|TH|TO|TL|TN|TD|TS|TU|TX|TK|TV|UG|UP|AE|UK|US|UY|UZ|NH|VE|VM|VQ|WQ|WF|WI|YM|ZA|ZI)$"),
                "Please enter a valid country code.", RecipientToField(nameof(IFireFormRecipient.Country)));
            //c_48
            ValidateTrue(
                recipient.State.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.State)));
            //c_49
            //c_51
            //c_50
            ValidateTrue(
                !recipient.Country.IsEmpty() && recipient.Country.IsEqual("US") && !recipient.State.IsEmpty() && !recipient.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"),
                "Please enter a valid state code.", RecipientToField(nameof(IFireFormRecipient.State)));
            //c_43
            ValidateTrue(
                recipient.City.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.City)));
            //c_45
            ValidateTrue(
                 !recipient.City.IsEmpty() && !recipient.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                 "Please enter a valid City.", RecipientToField(nameof(IFireFormRecipient.City)));
            //c_47
            ValidateTrue(
                recipient.PostalCode.IsEmpty(),
                "This field is required.", RecipientToField(nameof(IFireFormRecipient.PostalCode)));
            //c_52
            if (!(this is FireFormInterfaces.Forms2023.I_1042_S))
            {
                // The ZIP format applies only to US recipients, and is skipped when the object
                // also implements I_1042_S. A foreign postal code only has to be present and fit
                // in 15 characters.
                ValidateTrue(
                !recipient.Country.IsEmpty() && recipient.Country.IsEqual("US") &&
                !recipient.PostalCode.IsEmpty() && !recipient.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"),
                "Please enter a valid ZIP code.", RecipientToField(nameof(IFireFormRecipient.PostalCode)));
            }
            //c_34
            ValidateTrue(!recipient.PhoneNumber.IsEmpty() && !recipient.PhoneNumber.IsMatch(@"^\(?\d{3}\)?-? *\d{3}-? *-?\d{4}$"),
                "Please enter a valid phone number.", RecipientToField(nameof(IFireFormRecipient.PhoneNumber)));
            //c_33
            ValidateTrue(
                !recipient.Email.IsEmpty() && !recipient.Email.IsMatch(@"^.+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$"),
                "Please enter a valid email.", RecipientToField(nameof(IFireFormRecipient.Email)));
        }
        /// <summary>
        /// Records a failure when the condition is true, so each condition describes the broken
        /// state. One ValidatorResult with the same message is added per field name, so a
        /// cross-field rule marks every listed field. With no field names, nothing is recorded even
        /// when the condition is true.
        /// </summary>
        private void ValidateTrue(bool trueExpression, string message, params string[] fields)
        {
            if (trueExpression)
            {
                foreach (var field in fields)
                {
                    _formErrors.Add(new ValidatorResult(false, message, field));
                }

            }
        }
        private void ValidateFalse(bool falseExpression, string message, params string[] fields)
        {
            if (!falseExpression)
            {
                foreach (var field in fields)
                {
                    _formErrors.Add(new ValidatorResult(false, message, field));
                }
            }
        }





        /// <summary>
        /// Flattens the record into a list of typed FieldData entries: one per property in
        /// declaration order, followed by the two composed address lines. Each name is the property
        /// name plus "#". Strings use FieldDataString, dates FieldDataDate, amounts
        /// FieldDataDecimal and flags FieldDataBool, with null values passed on unchanged. Values
        /// come through the getters, so strings are already truncated and the payer state and
        /// applicable checkbox are upper-cased.
        /// </summary>
        public List<FieldData> ToFieldData()
        {
            List<FieldData> fields = new List<FieldData>();

            // The payer block comes first, in the same order as the properties.
            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_TIN_#",
                Value = this.PAYERS_TIN_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_name1_#",
                Value = this.PAYERS_name1_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_street_address1_#",
                Value = this.PAYERS_street_address1_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_street_address2_#",
                Value = this.PAYERS_street_address2_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_city_#",
                Value = this.PAYERS_city_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_state_#",
                Value = this.PAYERS_state_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_country_#",
                Value = this.PAYERS_country_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_postal_code_#",
                Value = this.PAYERS_postal_code_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_telephone_number_#",
                Value = this.PAYERS_telephone_number_,
            });

            // The payer e-mail is exported under its LENDERS_email_ property name.
            fields.Add(new FieldDataString()
            {
                Name = "LENDERS_email_#",
                Value = this.LENDERS_email_,
            });

            // The recipient block follows, ending with phone and e-mail.
            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_TIN_#",
                Value = this.RECIPIENTS_TIN_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_name1_#",
                Value = this.RECIPIENTS_name1_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_name2_#",
                Value = this.RECIPIENTS_name2_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_address1_#",
                Value = this.RECIPIENTS_address1_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_address2_#",
                Value = this.RECIPIENTS_address2_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_city_#",
                Value = this.RECIPIENTS_city_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_state_#",
                Value = this.RECIPIENTS_state_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_country_#",
                Value = this.RECIPIENTS_country_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_ZIP_#",
                Value = this.RECIPIENTS_ZIP_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "Recipient_phone_#",
                Value = this.Recipient_phone_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "Recipient_email_#",
                Value = this.Recipient_email_,
            });

            // Exported as the getter returns it, at most two upper-case characters.
            fields.Add(new FieldDataString()
            {
                Name = "Applicable_checkbox_#",
                Value = this.Applicable_checkbox_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "Description_property_#",
                Value = this.Description_property_,
            });

            // Dates go out as FieldDataDate, with the nullable DateTime unchanged.
            fields.Add(new FieldDataDate()
            {
                Name = "Date_acquired_#",
                Value = this.Date_acquired_,
            });

            fields.Add(new FieldDataDate()
            {
                Name = "Date_sold_#",
                Value = this.Date_sold_,
            });

            // Amounts go out as FieldDataDecimal. Negative values allowed by the signed patterns
            // are passed on as they are.
            fields.Add(new FieldDataDecimal()
            {
                Name = "Proceeds_#",
                Value = this.Proceeds_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Cost_other_basis_#",
                Value = this.Cost_other_basis_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Accrued_market_discount_#",
                Value = this.Accrued_market_discount_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Wash_loss_disallowed_#",
                Value = this.Wash_loss_disallowed_,
            });

            // Box flags go out as FieldDataBool, keeping null distinct from false.
            fields.Add(new FieldDataBool()
            {
                Name = "Short_term_gain_or_loss_#",
                Value = this.Short_term_gain_or_loss_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "Long_term_gain_or_loss_#",
                Value = this.Long_term_gain_or_loss_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "Ordinary_#",
                Value = this.Ordinary_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "Collectibles_#",
                Value = this.Collectibles_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "QOF_#",
                Value = this.QOF_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Federal_tax_withheld_#",
                Value = this.Federal_tax_withheld_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "noncovered_security_#",
                Value = this.noncovered_security_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "Gross_proceeds_#",
                Value = this.Gross_proceeds_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "Net_proceeds_#",
                Value = this.Net_proceeds_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "loss_not_allowed_1d_#",
                Value = this.loss_not_allowed_1d_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Profit_loss_closed_contracts_#",
                Value = this.Profit_loss_closed_contracts_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "loss_open_contracts_17_#",
                Value = this.loss_open_contracts_17_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "loss_open_contracts_18_#",
                Value = this.loss_open_contracts_18_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Aggregate_profit_loss_contracts_#",
                Value = this.Aggregate_profit_loss_contracts_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "basis_reported_toIRS_#",
                Value = this.basis_reported_toIRS_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "Bartering_#",
                Value = this.Bartering_,
            });

            // State rows follow the box values: name, identification, then withholding for row a,
            // and the same for row b.
            fields.Add(new FieldDataString()
            {
                Name = "State_name1_#",
                Value = this.State_name1_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "State_identification_a_#",
                Value = this.State_identification_a_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "State_tax_withheld_a_#",
                Value = this.State_tax_withheld_a_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "State_name2_#",
                Value = this.State_name2_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "State_identification_b_#",
                Value = this.State_identification_b_,
            });

            fields.Add(new FieldDataDecimal()
            {
                Name = "State_tax_withheld_b_#",
                Value = this.State_tax_withheld_b_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "Account_number_#",
                Value = this.Account_number_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "CUSIP_number_#",
                Value = this.CUSIP_number_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "FATCA_filiing_requirement_#",
                Value = this.FATCA_filiing_requirement_,
            });

            // Only this entry drops the property's leading underscore: "2nd_TIN_not_#" rather than
            // "_2nd_TIN_not_#".
            fields.Add(new FieldDataBool()
            {
                Name = "2nd_TIN_not_#",
                Value = this._2nd_TIN_not_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "CORRECTED_#",
                Value = this.CORRECTED_,
            });

            fields.Add(new FieldDataBool()
            {
                Name = "VOID_#",
                Value = this.VOID_,
            });


            // The composed lines are computed at call time through the formatter and are added
            // after all stored fields.
            fields.Add(new FieldDataString()
            {
                Name = "PAYERS_city_state_country_zip_#",
                Value = this.PAYERS_city_state_country_zip_,
            });

            fields.Add(new FieldDataString()
            {
                Name = "RECIPIENTS_city_state_country_zip_#",
                Value = this.RECIPIENTS_city_state_country_zip_,
            });

            // A new list is built on every call, so changes a caller makes to it do not affect
            // this object.
            return fields;
        }







        private string StripLeadingUnderscore(string value)
        {
            if (value.Length >= 2)
            {
                if (value[0] == '_' && Char.IsDigit(value[1]))
                {
                    return value.Substring(1);
                }
            }
            return value;
        }





    }
}
