/*
 * Maps I_1099_B objects to and from the SQL Server table [Forms2023].[1099-B] by sending a whole
 * list as one table-valued parameter, @rows, of type Forms2023.1099-B_tbl. Select, Insert, Update
 * and Delete each check the connection and build their SQL from the table type's column list,
 * which is read once from the system catalog and kept in a static list. They then convert the
 * objects into a DataTable and execute. Select writes the fetched values back into the caller's
 * own objects, matched by Id through a per-call dictionary; the other three only execute. TIN
 * fields can be stored encrypted through optional delegates, and SetConnection must run before any
 * operation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;

namespace FireFormData.Forms2023
{
    /// <summary>
    /// The attributes label the class with form "1099-B" and year 2023. These are the same form and
    /// year as the schema Forms2023, the table [Forms2023].[1099-B] and the table type 1099-B_tbl
    /// that are hard-coded in every statement below.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2023)]
    [DataOperations]

    public class _1099_B_DatabaseOperations:IDatabaseOperations
    {
        #region fields

        /// <summary>
        /// Maps each record's Id to the caller's object for the current Select, Update or Delete.
        /// FillDictionary replaces it on each such call. FindDataObjectUsingDataRow reads it, so
        /// Select writes result rows into the very objects that were passed in rather than into new
        /// ones.
        /// </summary>
        private Dictionary<long, I_1099_B> _IdDataObjectDict=new Dictionary<long, I_1099_B>();

        private Dictionary<Guid, I_1099_B> _ObjectIdDataObjectDict=new Dictionary<Guid, I_1099_B>();

        /// <summary>
        /// Taken from IDatabaseConnection in SetConnection. The methods below open it when they
        /// find it closed, but nothing here closes or disposes it, so its lifetime stays with
        /// whoever supplied it.
        /// </summary>
        private SqlConnection _connection;

        /// <summary>
        /// May be null. When it is set, every command built here is enlisted in it, including the
        /// catalog lookup for column names, so all the work runs inside the caller's transaction.
        /// </summary>
        private SqlTransaction _transaction;

        /// <summary>
        /// Optional. When it is set, GetDataIntoTableValue blanks each plain TIN column and stores
        /// the TIN only in its __enc column, after passing it through this delegate.
        /// </summary>
        private Func<string, string> _encrypt;

        /// <summary>
        /// Optional. When it is set, FillObjectFromDataRow falls back to decrypting the __enc
        /// column whenever the plain TIN column is null, empty or whitespace.
        /// </summary>
        private Func<string,string> _decrypt;

        /// <summary>
        /// Column names of the table type, shared by every instance because the field is static. It
        /// stays empty until GetTableParameterColumnNames finds at least one column; after that the
        /// list is returned without querying again.
        /// </summary>
        private static List<string> _tableColumnNames = new List<string>();
        #endregion

        #region constructor

        /// <summary>
        /// Does no setup. SetConnection has to be called before Select, Insert, Update or Delete,
        /// otherwise CheckConnection throws.
        /// </summary>
        public _1099_B_DatabaseOperations()
        {
            
        }
        #endregion
        #region methods



        /// <summary>
        /// Either delegate may be null, and the two act independently. With only encrypt set, TINs
        /// are written as a blank plain value plus an encrypted copy, and reading them back without
        /// decrypt yields the blank plain value. The delegates apply to every conversion that runs
        /// after this call.
        /// </summary>
        public void SetEncryptionMethods(Func<string,string> encrypt, Func<string,string> decrypt)
        {
            this._encrypt = encrypt;
            this._decrypt = decrypt;
        }


        /// <summary>
        /// Copies the connection and transaction references at the moment of the call. If the
        /// IDatabaseConnection later switches to another transaction, this object keeps using the
        /// old one until SetConnection runs again.
        /// </summary>
        public void SetConnection(IDatabaseConnection connection)
        {
            this._connection = connection.Connection;
            this._transaction= connection.Transaction;
        }
        public DatabaseOperationResult Select(List<object> dataItems)
        {
            CheckConnection();
            string sql = GetSelectSql();
            // The lookup has to be filled before ExecuteData, which resolves every returned row to
            // an object through it. Duplicate Ids make ToDictionary throw here, so that exception
            // escapes Select instead of being returned as a failed result.
            FillDictionary(ChangeListType(dataItems));
            return ExecuteData(ChangeListType(dataItems), sql);
        }

        public DatabaseOperationResult Insert(List<object> dataItems)
        {
            CheckConnection();
            string sql = GetInsertSql();
            // Fewer than 1,000 items go out in a single statement. The count is taken before
            // non-I_1099_B items are filtered out, so a list of 1,200 objects of which only 300
            // qualify still takes the chunked path. An empty list sends an empty table and inserts
            // nothing.
            if (dataItems.Count < 1_000)
            {
                return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
            }
            else
            {
                string connectionString = _connection.ConnectionString;
                ConcurrentBag<DatabaseOperationResult> results = new ConcurrentBag<DatabaseOperationResult>();
                // Each list that ChunkBy(500) yields is sent as its own statement, one after
                // another on the same connection and transaction. A failing chunk does not stop
                // the loop, so later chunks are still attempted, and this method does not undo
                // rows written by earlier chunks.
                IEnumerable<List<object>> batchObjects = dataItems.ChunkBy(500);
                foreach (List<object> items in batchObjects)
                {
                        // ChangeListType filters each chunk separately. A chunk made only of
                        // non-I_1099_B objects sends an empty table, which inserts nothing and
                        // still reports success.
                        DatabaseOperationResult result= ExecuteSql(ChangeListType(items), sql, _connection, _transaction);
                        results.Add(result);
                }

                // After all chunks have run, a failed result is returned if one exists. The bag's
                // enumeration order is not defined, so when several chunks fail, any one of their
                // results may come back.
                foreach (DatabaseOperationResult result in results)
                {
                    if (!result.Success)
                    {
                        return result;
                    }
                }

                // Every collected result succeeded at this point, so taking any one of them from
                // the bag gives the overall success result.
                results.TryTake(out DatabaseOperationResult res);
                return res;
            }
        }

        /// <summary>
        /// Overwrites the stored columns of existing rows whose Id appears in the list, using the
        /// values from the objects. Ids with no stored row are simply not matched by the join.
        /// Items that are not I_1099_B are ignored, and duplicate Ids throw from FillDictionary
        /// before any SQL runs.
        /// </summary>
        public DatabaseOperationResult Update(List<object> dataItems)
        {
            CheckConnection();
            string sql = GetUpdateSql();
            FillDictionary(ChangeListType(dataItems));
            return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
        }

        public DatabaseOperationResult Delete(List<object> dataItems)
        {
            CheckConnection();
            string sql = GetDeleteSql();
            FillDictionary(ChangeListType(dataItems));
            return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
        }

        /// <summary>
        /// Keeps the items whose runtime type implements I_1099_B and casts them, silently dropping
        /// anything else while preserving order. A null element throws NullReferenceException
        /// because GetType is called on it.
        /// </summary>
        private List<I_1099_B> ChangeListType(List<object> objects)
        {
            Type type = typeof(I_1099_B);
            List<I_1099_B> operableItems = objects.Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_B)q).ToList();
            return operableItems;
        }

        /// <summary>
        /// Uses the same filter as ChangeListType but returns the items still typed as object. A
        /// caller can use it to pick out of a mixed list the entries this class will act on.
        /// </summary>
        public List<object> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_B);
            List<object> operableItems = objects.Where(q => type.IsAssignableFrom(q.GetType())).ToList();
            return operableItems;
        }


        #endregion
        #region private methods
        /// <summary>
        /// Guards the four public operations. A missing connection surfaces as a plain Exception
        /// before any SQL is built.
        /// </summary>
        private void CheckConnection()
        {
            if (this._connection == null)
            {
                throw new Exception("SetConnection must be called before other methods");
            }
        }

        /// <summary>
        /// Empties the Id lookup. FillDictionary calls this and then replaces the dictionary with a
        /// new one, so afterwards it holds only the current call's items.
        /// </summary>
        private void ClearDictionaries()
        {
            _IdDataObjectDict.Clear();
        }


        /// <summary>
        /// Rebuilds the Id lookup from the current call's items. ToDictionary throws
        /// ArgumentException when two items share an Id (for example, two records both with Id 7),
        /// and because this runs outside any try block the exception reaches the caller.
        /// </summary>
        private void FillDictionary(List<I_1099_B> dataItems)
        {
            ClearDictionaries();
            _IdDataObjectDict = dataItems.ToDictionary(x => x.Id, x => x);
        }

        private DatabaseOperationResult ExecuteData(List<I_1099_B> dataItems, string sql)
        {
            // A connection that is already open is reused as it is. Only a closed one is opened
            // here, and it is left open afterwards.
            if (_connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }

            using (SqlCommand command = new SqlCommand())
            {
                // SqlCommand requires a command on a connection with a pending local transaction
                // to carry that transaction, so the stored one is attached whenever it exists.
                if (_transaction != null)
                {
                    command.Transaction = _transaction;
                }

                command.Connection = _connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                // The table carries every column of the table type, even though the join only
                // needs Id. It is built the same way as the table that Insert and Update send.
                DataTable dataTable = GetDataIntoTableValue(dataItems);
                // One structured parameter carries all the items, so the whole list goes to the
                // server in a single command. TypeName names the user-defined table type that the
                // server expects for @rows.
                SqlParameter parameter = new SqlParameter("@rows", SqlDbType.Structured);
                parameter.Value = dataTable;
                parameter.TypeName = "Forms2023.1099-B_tbl";
                command.Parameters.Add(parameter);
                try
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        DataSet dataSet = new DataSet();
                        // Fill runs the query and buffers the whole result. Tables[0] is the
                        // single result set that the SELECT returns.
                        adapter.Fill(dataSet);
                        DataTable dt = dataSet.Tables[0];
                        foreach (DataRow row in dt.Rows)
                        {
                            // Each row's Id came from @rows through the join, so it normally finds
                            // its object. A row with no match throws, and the catch below turns
                            // that into a failed result.
                            I_1099_B dataObject = FindDataObjectUsingDataRow(row);
                            if (dataObject == null)
                            {
                                throw new Exception("Value not found when mapping results");
                            }

                            FillObjectFromDataRow(row, dataObject);
                        }
                    }

                    return new DatabaseOperationResult(true, null, "");
                }
                catch (Exception e)
                {
                    return new DatabaseOperationResult(false, e, sql);
                }
            }
        }

        /// <summary>
        /// Looks up the caller's object for a result row by its Id. The cast needs the Id column to
        /// come back as a 64-bit integer; otherwise InvalidCastException is thrown and ExecuteData
        /// reports a failure. Returns null when the Id is not in the current dictionary.
        /// </summary>
        private I_1099_B FindDataObjectUsingDataRow(DataRow row)
        {
            long id = (long)row["Id"];
            if (_IdDataObjectDict.ContainsKey(id))
            {
                return _IdDataObjectDict[id];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the columns of one result row into an existing object. Each property is set only
        /// when its column exists in the table type, the same rule GetSelectSql uses to choose the
        /// selected columns, so every column checked here is present in the row. Field&lt;T&gt;
        /// throws InvalidCastException when the stored column type does not fit T, and database
        /// nulls become null properties.
        /// </summary>
        private void FillObjectFromDataRow(DataRow row, I_1099_B dataObject)
        {
            // Served from the static cache after the first call, so calling it once per row only
            // returns the list. Copying it into a HashSet gives constant-time membership tests for
            // the many checks below.
            List<string> properties = GetTableParameterColumnNames("Forms2023", "1099-B_tbl");
            HashSet<string> columns = new HashSet<string>();
            foreach (string prop in properties)
            {
                columns.Add(prop);
            }

            dataObject.Id = (long)row["Id"];
            // With decrypt set, a non-blank plain column wins, and the __enc column is read only
            // when the plain one is null, empty or whitespace. Rows written while encrypt was set
            // have a blank plain column, so they take the decrypt branch; for example, a plain
            // value "" and an __enc value "X" give _decrypt("X"). GetSelectSql always selects
            // PAYERS_TIN__enc alongside PAYERS_TIN_, so the column is there to read.
            if (columns.Contains("PAYERS_TIN_"))
            {
                if (_decrypt != null)
                {
                    if (!string.IsNullOrWhiteSpace(row.Field<string>("PAYERS_TIN_")))
                    {
                        dataObject.PAYERS_TIN_ = row.Field<string>("PAYERS_TIN_");
                    }
                    else
                    {
                        dataObject.PAYERS_TIN_ = _decrypt(row.Field<string>("PAYERS_TIN__enc"));
                    }

                }
                else
                {
                    // Without decrypt, the plain column is used as it is, so a row that was stored
                    // encrypted comes back with a blank TIN.
                    dataObject.PAYERS_TIN_ = row.Field<string>("PAYERS_TIN_");
                }


            }


            // Text columns like this one are copied straight across, and a database null becomes a
            // null string.
            if (columns.Contains("PAYERS_name1_"))
            {
                dataObject.PAYERS_name1_ = row.Field<string>("PAYERS_name1_");
            }


            if (columns.Contains("PAYERS_street_address1_"))
            {
                dataObject.PAYERS_street_address1_ = row.Field<string>("PAYERS_street_address1_");
            }


            if (columns.Contains("PAYERS_street_address2_"))
            {
                dataObject.PAYERS_street_address2_ = row.Field<string>("PAYERS_street_address2_");
            }


            if (columns.Contains("PAYERS_city_"))
            {
                dataObject.PAYERS_city_ = row.Field<string>("PAYERS_city_");
            }


            if (columns.Contains("PAYERS_state_"))
            {
                dataObject.PAYERS_state_ = row.Field<string>("PAYERS_state_");
            }


            if (columns.Contains("PAYERS_country_"))
            {
                dataObject.PAYERS_country_ = row.Field<string>("PAYERS_country_");
            }


            if (columns.Contains("PAYERS_postal_code_"))
            {
                dataObject.PAYERS_postal_code_ = row.Field<string>("PAYERS_postal_code_");
            }


            if (columns.Contains("PAYERS_telephone_number_"))
            {
                dataObject.PAYERS_telephone_number_ = row.Field<string>("PAYERS_telephone_number_");
            }


            if (columns.Contains("LENDERS_email_"))
            {
                dataObject.LENDERS_email_ = row.Field<string>("LENDERS_email_");
            }


            // Follows the same plain-or-decrypt rule as PAYERS_TIN_, using the RECIPIENTS_TIN__enc
            // column.
            if (columns.Contains("RECIPIENTS_TIN_"))
            {
                if (_decrypt != null)
                {
                    if (!string.IsNullOrWhiteSpace(row.Field<string>("RECIPIENTS_TIN_")))
                    {
                        dataObject.RECIPIENTS_TIN_ = row.Field<string>("RECIPIENTS_TIN_");
                    }
                    else
                    {
                        dataObject.RECIPIENTS_TIN_ = _decrypt(row.Field<string>("RECIPIENTS_TIN__enc"));
                    }

                }
                else
                {
                    dataObject.RECIPIENTS_TIN_ = row.Field<string>("RECIPIENTS_TIN_");
                }


            }


            if (columns.Contains("RECIPIENTS_name1_"))
            {
                dataObject.RECIPIENTS_name1_ = row.Field<string>("RECIPIENTS_name1_");
            }


            if (columns.Contains("RECIPIENTS_name2_"))
            {
                dataObject.RECIPIENTS_name2_ = row.Field<string>("RECIPIENTS_name2_");
            }


            if (columns.Contains("RECIPIENTS_address1_"))
            {
                dataObject.RECIPIENTS_address1_ = row.Field<string>("RECIPIENTS_address1_");
            }


            if (columns.Contains("RECIPIENTS_address2_"))
            {
                dataObject.RECIPIENTS_address2_ = row.Field<string>("RECIPIENTS_address2_");
            }


            if (columns.Contains("RECIPIENTS_city_"))
            {
                dataObject.RECIPIENTS_city_ = row.Field<string>("RECIPIENTS_city_");
            }


            if (columns.Contains("RECIPIENTS_state_"))
            {
                dataObject.RECIPIENTS_state_ = row.Field<string>("RECIPIENTS_state_");
            }


            if (columns.Contains("RECIPIENTS_country_"))
            {
                dataObject.RECIPIENTS_country_ = row.Field<string>("RECIPIENTS_country_");
            }


            if (columns.Contains("RECIPIENTS_ZIP_"))
            {
                dataObject.RECIPIENTS_ZIP_ = row.Field<string>("RECIPIENTS_ZIP_");
            }


            if (columns.Contains("Recipient_phone_"))
            {
                dataObject.Recipient_phone_ = row.Field<string>("Recipient_phone_");
            }


            if (columns.Contains("Recipient_email_"))
            {
                dataObject.Recipient_email_ = row.Field<string>("Recipient_email_");
            }


            if (columns.Contains("Applicable_checkbox_"))
            {
                dataObject.Applicable_checkbox_ = row.Field<string>("Applicable_checkbox_");
            }


            if (columns.Contains("Description_property_"))
            {
                dataObject.Description_property_ = row.Field<string>("Description_property_");
            }


            // Read as DateTime?, so the stored column has to be a date or date-time SQL type.
            if (columns.Contains("Date_acquired_"))
            {
                dataObject.Date_acquired_ = row.Field<DateTime?>("Date_acquired_");
            }


            if (columns.Contains("Date_sold_"))
            {
                dataObject.Date_sold_ = row.Field<DateTime?>("Date_sold_");
            }


            // Amounts are read as decimal?, so these columns have to come back as a decimal or
            // money SQL type.
            if (columns.Contains("Proceeds_"))
            {
                dataObject.Proceeds_ = row.Field<decimal?>("Proceeds_");
            }


            if (columns.Contains("Cost_other_basis_"))
            {
                dataObject.Cost_other_basis_ = row.Field<decimal?>("Cost_other_basis_");
            }


            if (columns.Contains("Accrued_market_discount_"))
            {
                dataObject.Accrued_market_discount_ = row.Field<decimal?>("Accrued_market_discount_");
            }


            if (columns.Contains("Wash_loss_disallowed_"))
            {
                dataObject.Wash_loss_disallowed_ = row.Field<decimal?>("Wash_loss_disallowed_");
            }


            // Flags are read as bool?, which fits a bit column; a database null stays null rather
            // than becoming false.
            if (columns.Contains("Short_term_gain_or_loss_"))
            {
                dataObject.Short_term_gain_or_loss_ = row.Field<bool?>("Short_term_gain_or_loss_");
            }


            if (columns.Contains("Long_term_gain_or_loss_"))
            {
                dataObject.Long_term_gain_or_loss_ = row.Field<bool?>("Long_term_gain_or_loss_");
            }


            if (columns.Contains("Ordinary_"))
            {
                dataObject.Ordinary_ = row.Field<bool?>("Ordinary_");
            }


            if (columns.Contains("Collectibles_"))
            {
                dataObject.Collectibles_ = row.Field<bool?>("Collectibles_");
            }


            if (columns.Contains("QOF_"))
            {
                dataObject.QOF_ = row.Field<bool?>("QOF_");
            }


            if (columns.Contains("Federal_tax_withheld_"))
            {
                dataObject.Federal_tax_withheld_ = row.Field<decimal?>("Federal_tax_withheld_");
            }


            if (columns.Contains("noncovered_security_"))
            {
                dataObject.noncovered_security_ = row.Field<bool?>("noncovered_security_");
            }


            if (columns.Contains("Gross_proceeds_"))
            {
                dataObject.Gross_proceeds_ = row.Field<bool?>("Gross_proceeds_");
            }


            if (columns.Contains("Net_proceeds_"))
            {
                dataObject.Net_proceeds_ = row.Field<bool?>("Net_proceeds_");
            }


            if (columns.Contains("loss_not_allowed_1d_"))
            {
                dataObject.loss_not_allowed_1d_ = row.Field<bool?>("loss_not_allowed_1d_");
            }


            if (columns.Contains("Profit_loss_closed_contracts_"))
            {
                dataObject.Profit_loss_closed_contracts_ = row.Field<decimal?>("Profit_loss_closed_contracts_");
            }


            if (columns.Contains("loss_open_contracts_17_"))
            {
                dataObject.loss_open_contracts_17_ = row.Field<decimal?>("loss_open_contracts_17_");
            }


            if (columns.Contains("loss_open_contracts_18_"))
            {
                dataObject.loss_open_contracts_18_ = row.Field<decimal?>("loss_open_contracts_18_");
            }


            if (columns.Contains("Aggregate_profit_loss_contracts_"))
            {
                dataObject.Aggregate_profit_loss_contracts_ = row.Field<decimal?>("Aggregate_profit_loss_contracts_");
            }


            if (columns.Contains("basis_reported_toIRS_"))
            {
                dataObject.basis_reported_toIRS_ = row.Field<bool?>("basis_reported_toIRS_");
            }


            if (columns.Contains("Bartering_"))
            {
                dataObject.Bartering_ = row.Field<decimal?>("Bartering_");
            }


            if (columns.Contains("State_name1_"))
            {
                dataObject.State_name1_ = row.Field<string>("State_name1_");
            }


            if (columns.Contains("State_identification_a_"))
            {
                dataObject.State_identification_a_ = row.Field<string>("State_identification_a_");
            }


            if (columns.Contains("State_tax_withheld_a_"))
            {
                dataObject.State_tax_withheld_a_ = row.Field<decimal?>("State_tax_withheld_a_");
            }


            if (columns.Contains("State_name2_"))
            {
                dataObject.State_name2_ = row.Field<string>("State_name2_");
            }


            if (columns.Contains("State_identification_b_"))
            {
                dataObject.State_identification_b_ = row.Field<string>("State_identification_b_");
            }


            if (columns.Contains("State_tax_withheld_b_"))
            {
                dataObject.State_tax_withheld_b_ = row.Field<decimal?>("State_tax_withheld_b_");
            }


            if (columns.Contains("Account_number_"))
            {
                dataObject.Account_number_ = row.Field<string>("Account_number_");
            }


            if (columns.Contains("CUSIP_number_"))
            {
                dataObject.CUSIP_number_ = row.Field<string>("CUSIP_number_");
            }


            if (columns.Contains("FATCA_filiing_requirement_"))
            {
                dataObject.FATCA_filiing_requirement_ = row.Field<bool?>("FATCA_filiing_requirement_");
            }


            if (columns.Contains("_2nd_TIN_not_"))
            {
                dataObject._2nd_TIN_not_ = row.Field<bool?>("_2nd_TIN_not_");
            }


            if (columns.Contains("CORRECTED_"))
            {
                dataObject.CORRECTED_ = row.Field<bool?>("CORRECTED_");
            }


            if (columns.Contains("VOID_"))
            {
                dataObject.VOID_ = row.Field<bool?>("VOID_");
            }
        }

        private DatabaseOperationResult ExecuteSql(List<I_1099_B> dataItems,
            string sql, SqlConnection connection, SqlTransaction transaction)
        {

            // Opened only when closed and left open afterwards, as in ExecuteData.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            using (SqlCommand command = new SqlCommand())
            {
                if (transaction != null)
                {
                    command.Transaction = transaction;
                }

                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                // Built outside the try, so a failure while loading column names or inside the
                // encrypt delegate escapes as an exception rather than as a failed result.
                DataTable dataTable = GetDataIntoTableValue(dataItems);
                SqlParameter parameter = new SqlParameter("@rows", SqlDbType.Structured);
                parameter.Value = dataTable;
                parameter.TypeName = "Forms2023.1099-B_tbl";
                command.Parameters.Add(parameter);

                try
                {
                    command.ExecuteNonQuery();
                    return new DatabaseOperationResult(true, null, "");
                }
                catch (Exception e)
                {
                    return new DatabaseOperationResult(false, e, sql);
                }
            }

        }



        private DataTable GetDataIntoTableValue(List<I_1099_B> dataItems)
        {
            DataTable table = new DataTable();

            // Columns are added in the order the catalog query returns them, which is by
            // column_id. SqlClient matches a DataTable's columns to a table type by position, so
            // keeping this order is what lines each value up with its table-type column.
            List<string> properties = GetTableParameterColumnNames("Forms2023", "1099-B_tbl");
            HashSet<string> columns = new HashSet<string>();
            foreach (string prop in properties)
            {
                table.Columns.Add(prop);
                columns.Add(prop);
            }

            foreach (I_1099_B dataItem in dataItems)
            {
                DataRow row = table.NewRow();
                // Id is written unconditionally, so the table type must have an Id column. The
                // joins in Select, Update and Delete and the insert all depend on it.
                row["Id"] = dataItem.Id;

                // A null VOID_ is written as DBNull explicitly; the other properties below are
                // assigned as they are.
                if (columns.Contains("VOID_"))
                {
                    if (dataItem.VOID_ != null)
                    {
                        row["VOID_"] = dataItem.VOID_;
                    }
                    else
                    {
                        row["VOID_"] = DBNull.Value;
                    }
                }


                if (columns.Contains("CORRECTED_"))
                {
                    row["CORRECTED_"] = dataItem.CORRECTED_;
                }


                if (columns.Contains("PAYERS_city_"))
                {
                    row["PAYERS_city_"] = dataItem.PAYERS_city_;
                }


                if (columns.Contains("PAYERS_postal_code_"))
                {
                    row["PAYERS_postal_code_"] = dataItem.PAYERS_postal_code_;
                }


                // With encrypt set, the plain column gets an empty string and __enc gets the
                // encrypted value; for example, a TIN "A" stores "" and _encrypt("A"). Without
                // encrypt, the plain value is stored and __enc is empty. Both columns are always
                // written, so the table type must contain PAYERS_TIN__enc whenever it contains
                // PAYERS_TIN_, or the row indexer throws ArgumentException.
                if (columns.Contains("PAYERS_TIN_"))
                {
                    if (_encrypt != null)
                    {
                        row["PAYERS_TIN_"] = string.Empty;
                        row["PAYERS_TIN__enc"] = _encrypt(dataItem.PAYERS_TIN_);
                    }
                    else
                    {
                        row["PAYERS_TIN_"] = dataItem.PAYERS_TIN_;
                        row["PAYERS_TIN__enc"] = string.Empty;
                    }

                }


                // Applies the same rule to the recipient's TIN and its RECIPIENTS_TIN__enc column.
                if (columns.Contains("RECIPIENTS_TIN_"))
                {
                    if (_encrypt != null)
                    {
                        row["RECIPIENTS_TIN_"] = string.Empty;
                        row["RECIPIENTS_TIN__enc"] = _encrypt(dataItem.RECIPIENTS_TIN_);
                    }
                    else
                    {
                        row["RECIPIENTS_TIN_"] = dataItem.RECIPIENTS_TIN_;
                        row["RECIPIENTS_TIN__enc"] = string.Empty;
                    }

                }


                if (columns.Contains("RECIPIENTS_name1_"))
                {
                    row["RECIPIENTS_name1_"] = dataItem.RECIPIENTS_name1_;
                }


                if (columns.Contains("RECIPIENTS_name2_"))
                {
                    row["RECIPIENTS_name2_"] = dataItem.RECIPIENTS_name2_;
                }


                if (columns.Contains("RECIPIENTS_address1_"))
                {
                    row["RECIPIENTS_address1_"] = dataItem.RECIPIENTS_address1_;
                }


                if (columns.Contains("RECIPIENTS_address2_"))
                {
                    row["RECIPIENTS_address2_"] = dataItem.RECIPIENTS_address2_;
                }


                if (columns.Contains("RECIPIENTS_city_"))
                {
                    row["RECIPIENTS_city_"] = dataItem.RECIPIENTS_city_;
                }


                if (columns.Contains("RECIPIENTS_state_"))
                {
                    row["RECIPIENTS_state_"] = dataItem.RECIPIENTS_state_;
                }


                if (columns.Contains("RECIPIENTS_country_"))
                {
                    row["RECIPIENTS_country_"] = dataItem.RECIPIENTS_country_;
                }


                if (columns.Contains("RECIPIENTS_ZIP_"))
                {
                    row["RECIPIENTS_ZIP_"] = dataItem.RECIPIENTS_ZIP_;
                }


                if (columns.Contains("FATCA_filiing_requirement_"))
                {
                    row["FATCA_filiing_requirement_"] = dataItem.FATCA_filiing_requirement_;
                }


                if (columns.Contains("_2nd_TIN_not_"))
                {
                    row["_2nd_TIN_not_"] = dataItem._2nd_TIN_not_;
                }


                if (columns.Contains("State_identification_a_"))
                {
                    row["State_identification_a_"] = dataItem.State_identification_a_;
                }


                if (columns.Contains("State_tax_withheld_a_"))
                {
                    // Decimals are written as text with the invariant culture, so 1234.5m becomes
                    // "1234.5" on every machine and never "1234,5", which would not convert to the
                    // same number on the server. A null amount becomes null through the
                    // null-conditional operator.
                    row["State_tax_withheld_a_"] = dataItem.State_tax_withheld_a_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("State_identification_b_"))
                {
                    row["State_identification_b_"] = dataItem.State_identification_b_;
                }


                if (columns.Contains("State_tax_withheld_b_"))
                {
                    row["State_tax_withheld_b_"] = dataItem.State_tax_withheld_b_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Account_number_"))
                {
                    row["Account_number_"] = dataItem.Account_number_;
                }


                if (columns.Contains("CUSIP_number_"))
                {
                    row["CUSIP_number_"] = dataItem.CUSIP_number_;
                }


                if (columns.Contains("Cost_other_basis_"))
                {
                    row["Cost_other_basis_"] = dataItem.Cost_other_basis_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Profit_loss_closed_contracts_"))
                {
                    row["Profit_loss_closed_contracts_"] = dataItem.Profit_loss_closed_contracts_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("loss_open_contracts_17_"))
                {
                    row["loss_open_contracts_17_"] = dataItem.loss_open_contracts_17_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("loss_open_contracts_18_"))
                {
                    row["loss_open_contracts_18_"] = dataItem.loss_open_contracts_18_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Aggregate_profit_loss_contracts_"))
                {
                    row["Aggregate_profit_loss_contracts_"] = dataItem.Aggregate_profit_loss_contracts_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Bartering_"))
                {
                    row["Bartering_"] = dataItem.Bartering_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("noncovered_security_"))
                {
                    row["noncovered_security_"] = dataItem.noncovered_security_;
                }


                if (columns.Contains("loss_not_allowed_1d_"))
                {
                    row["loss_not_allowed_1d_"] = dataItem.loss_not_allowed_1d_;
                }


                if (columns.Contains("Proceeds_"))
                {
                    row["Proceeds_"] = dataItem.Proceeds_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Date_sold_"))
                {
                    // Dates are written as yyyy-MM-dd text with the invariant culture. Any time of
                    // day on the property is dropped, and the order of year, month and day does
                    // not depend on the machine's culture.
                    row["Date_sold_"] = dataItem.Date_sold_?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }


                if (columns.Contains("State_name2_"))
                {
                    row["State_name2_"] = dataItem.State_name2_;
                }


                if (columns.Contains("State_name1_"))
                {
                    row["State_name1_"] = dataItem.State_name1_;
                }


                if (columns.Contains("Date_acquired_"))
                {
                    row["Date_acquired_"] = dataItem.Date_acquired_?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Description_property_"))
                {
                    row["Description_property_"] = dataItem.Description_property_;
                }


                if (columns.Contains("Accrued_market_discount_"))
                {
                    row["Accrued_market_discount_"] = dataItem.Accrued_market_discount_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Wash_loss_disallowed_"))
                {
                    row["Wash_loss_disallowed_"] = dataItem.Wash_loss_disallowed_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("Federal_tax_withheld_"))
                {
                    row["Federal_tax_withheld_"] = dataItem.Federal_tax_withheld_?.ToString(CultureInfo.InvariantCulture);
                }


                if (columns.Contains("QOF_"))
                {
                    row["QOF_"] = dataItem.QOF_;
                }


                if (columns.Contains("Collectibles_"))
                {
                    row["Collectibles_"] = dataItem.Collectibles_;
                }


                if (columns.Contains("Applicable_checkbox_"))
                {
                    row["Applicable_checkbox_"] = dataItem.Applicable_checkbox_;
                }


                if (columns.Contains("basis_reported_toIRS_"))
                {
                    row["basis_reported_toIRS_"] = dataItem.basis_reported_toIRS_;
                }


                if (columns.Contains("Recipient_email_"))
                {
                    row["Recipient_email_"] = dataItem.Recipient_email_;
                }


                if (columns.Contains("Recipient_phone_"))
                {
                    row["Recipient_phone_"] = dataItem.Recipient_phone_;
                }


                if (columns.Contains("PAYERS_name1_"))
                {
                    row["PAYERS_name1_"] = dataItem.PAYERS_name1_;
                }


                if (columns.Contains("PAYERS_street_address1_"))
                {
                    row["PAYERS_street_address1_"] = dataItem.PAYERS_street_address1_;
                }


                if (columns.Contains("PAYERS_street_address2_"))
                {
                    row["PAYERS_street_address2_"] = dataItem.PAYERS_street_address2_;
                }


                if (columns.Contains("LENDERS_email_"))
                {
                    row["LENDERS_email_"] = dataItem.LENDERS_email_;
                }


                if (columns.Contains("PAYERS_state_"))
                {
                    row["PAYERS_state_"] = dataItem.PAYERS_state_;
                }


                if (columns.Contains("PAYERS_country_"))
                {
                    row["PAYERS_country_"] = dataItem.PAYERS_country_;
                }


                if (columns.Contains("PAYERS_telephone_number_"))
                {
                    row["PAYERS_telephone_number_"] = dataItem.PAYERS_telephone_number_;
                }


                if (columns.Contains("Short_term_gain_or_loss_"))
                {
                    row["Short_term_gain_or_loss_"] = dataItem.Short_term_gain_or_loss_;
                }


                if (columns.Contains("Long_term_gain_or_loss_"))
                {
                    row["Long_term_gain_or_loss_"] = dataItem.Long_term_gain_or_loss_;
                }


                if (columns.Contains("Ordinary_"))
                {
                    row["Ordinary_"] = dataItem.Ordinary_;
                }


                if (columns.Contains("Gross_proceeds_"))
                {
                    row["Gross_proceeds_"] = dataItem.Gross_proceeds_;
                }


                if (columns.Contains("Net_proceeds_"))
                {
                    row["Net_proceeds_"] = dataItem.Net_proceeds_;
                }

                // A row is added only after all its columns are set. The table ends with one row
                // per item, or none for an empty list.
                table.Rows.Add(row);
            }

            return table;
        }

        private string GetInsertSql()
        {
            List<string> properties = GetTableParameterColumnNames("Forms2023", "1099-B_tbl");
            HashSet<string> columns = new HashSet<string>();
            foreach (string prop in properties)
            {
                columns.Add(prop);
            }

            // Two strings grow side by side: the target column list, and the SELECT list read from
            // @rows.
            string baseSql = "INSERT INTO [Forms2023].[1099-B] (";
            string trailingSql = ") SELECT ";
            // Id is always inserted from @rows, so new rows keep the Ids the caller assigned;
            // nothing here asks the database to generate one.
            baseSql += "[Id], ";
            trailingSql += "[Id], ";

            if (columns.Contains("VOID_"))
            {
                baseSql += "[VOID_], ";
                trailingSql += "[VOID_], ";
            }


            if (columns.Contains("CORRECTED_"))
            {
                baseSql += "[CORRECTED_], ";
                trailingSql += "[CORRECTED_], ";
            }


            if (columns.Contains("PAYERS_city_"))
            {
                baseSql += "[PAYERS_city_], ";
                trailingSql += "[PAYERS_city_], ";
            }


            if (columns.Contains("PAYERS_postal_code_"))
            {
                baseSql += "[PAYERS_postal_code_], ";
                trailingSql += "[PAYERS_postal_code_], ";
            }


            // Each TIN brings its __enc column along, matching GetDataIntoTableValue, which always
            // fills both.
            if (columns.Contains("PAYERS_TIN_"))
            {
                baseSql += "[PAYERS_TIN_], ";
                trailingSql += "[PAYERS_TIN_], ";
                baseSql += "[PAYERS_TIN__enc], ";
                trailingSql += "[PAYERS_TIN__enc], ";
            }


            if (columns.Contains("RECIPIENTS_TIN_"))
            {
                baseSql += "[RECIPIENTS_TIN_], ";
                trailingSql += "[RECIPIENTS_TIN_], ";
                baseSql += "[RECIPIENTS_TIN__enc], ";
                trailingSql += "[RECIPIENTS_TIN__enc], ";
            }


            if (columns.Contains("RECIPIENTS_name1_"))
            {
                baseSql += "[RECIPIENTS_name1_], ";
                trailingSql += "[RECIPIENTS_name1_], ";
            }


            if (columns.Contains("RECIPIENTS_name2_"))
            {
                baseSql += "[RECIPIENTS_name2_], ";
                trailingSql += "[RECIPIENTS_name2_], ";
            }


            if (columns.Contains("RECIPIENTS_address1_"))
            {
                baseSql += "[RECIPIENTS_address1_], ";
                trailingSql += "[RECIPIENTS_address1_], ";
            }


            if (columns.Contains("RECIPIENTS_address2_"))
            {
                baseSql += "[RECIPIENTS_address2_], ";
                trailingSql += "[RECIPIENTS_address2_], ";
            }


            if (columns.Contains("RECIPIENTS_city_"))
            {
                baseSql += "[RECIPIENTS_city_], ";
                trailingSql += "[RECIPIENTS_city_], ";
            }


            if (columns.Contains("RECIPIENTS_state_"))
            {
                baseSql += "[RECIPIENTS_state_], ";
                trailingSql += "[RECIPIENTS_state_], ";
            }


            if (columns.Contains("RECIPIENTS_country_"))
            {
                baseSql += "[RECIPIENTS_country_], ";
                trailingSql += "[RECIPIENTS_country_], ";
            }


            if (columns.Contains("RECIPIENTS_ZIP_"))
            {
                baseSql += "[RECIPIENTS_ZIP_], ";
                trailingSql += "[RECIPIENTS_ZIP_], ";
            }


            if (columns.Contains("FATCA_filiing_requirement_"))
            {
                baseSql += "[FATCA_filiing_requirement_], ";
                trailingSql += "[FATCA_filiing_requirement_], ";
            }


            if (columns.Contains("_2nd_TIN_not_"))
            {
                baseSql += "[_2nd_TIN_not_], ";
                trailingSql += "[_2nd_TIN_not_], ";
            }


            if (columns.Contains("State_identification_a_"))
            {
                baseSql += "[State_identification_a_], ";
                trailingSql += "[State_identification_a_], ";
            }


            if (columns.Contains("State_tax_withheld_a_"))
            {
                baseSql += "[State_tax_withheld_a_], ";
                trailingSql += "[State_tax_withheld_a_], ";
            }


            if (columns.Contains("State_identification_b_"))
            {
                baseSql += "[State_identification_b_], ";
                trailingSql += "[State_identification_b_], ";
            }


            if (columns.Contains("State_tax_withheld_b_"))
            {
                baseSql += "[State_tax_withheld_b_], ";
                trailingSql += "[State_tax_withheld_b_], ";
            }


            if (columns.Contains("Account_number_"))
            {
                baseSql += "[Account_number_], ";
                trailingSql += "[Account_number_], ";
            }


            if (columns.Contains("CUSIP_number_"))
            {
                baseSql += "[CUSIP_number_], ";
                trailingSql += "[CUSIP_number_], ";
            }


            if (columns.Contains("Cost_other_basis_"))
            {
                baseSql += "[Cost_other_basis_], ";
                trailingSql += "[Cost_other_basis_], ";
            }


            if (columns.Contains("Profit_loss_closed_contracts_"))
            {
                baseSql += "[Profit_loss_closed_contracts_], ";
                trailingSql += "[Profit_loss_closed_contracts_], ";
            }


            if (columns.Contains("loss_open_contracts_17_"))
            {
                baseSql += "[loss_open_contracts_17_], ";
                trailingSql += "[loss_open_contracts_17_], ";
            }


            if (columns.Contains("loss_open_contracts_18_"))
            {
                baseSql += "[loss_open_contracts_18_], ";
                trailingSql += "[loss_open_contracts_18_], ";
            }


            if (columns.Contains("Aggregate_profit_loss_contracts_"))
            {
                baseSql += "[Aggregate_profit_loss_contracts_], ";
                trailingSql += "[Aggregate_profit_loss_contracts_], ";
            }


            if (columns.Contains("Bartering_"))
            {
                baseSql += "[Bartering_], ";
                trailingSql += "[Bartering_], ";
            }


            if (columns.Contains("noncovered_security_"))
            {
                baseSql += "[noncovered_security_], ";
                trailingSql += "[noncovered_security_], ";
            }


            if (columns.Contains("loss_not_allowed_1d_"))
            {
                baseSql += "[loss_not_allowed_1d_], ";
                trailingSql += "[loss_not_allowed_1d_], ";
            }


            if (columns.Contains("Proceeds_"))
            {
                baseSql += "[Proceeds_], ";
                trailingSql += "[Proceeds_], ";
            }


            if (columns.Contains("Date_sold_"))
            {
                baseSql += "[Date_sold_], ";
                trailingSql += "[Date_sold_], ";
            }


            if (columns.Contains("State_name2_"))
            {
                baseSql += "[State_name2_], ";
                trailingSql += "[State_name2_], ";
            }


            if (columns.Contains("State_name1_"))
            {
                baseSql += "[State_name1_], ";
                trailingSql += "[State_name1_], ";
            }


            if (columns.Contains("Date_acquired_"))
            {
                baseSql += "[Date_acquired_], ";
                trailingSql += "[Date_acquired_], ";
            }


            if (columns.Contains("Description_property_"))
            {
                baseSql += "[Description_property_], ";
                trailingSql += "[Description_property_], ";
            }


            if (columns.Contains("Accrued_market_discount_"))
            {
                baseSql += "[Accrued_market_discount_], ";
                trailingSql += "[Accrued_market_discount_], ";
            }


            if (columns.Contains("Wash_loss_disallowed_"))
            {
                baseSql += "[Wash_loss_disallowed_], ";
                trailingSql += "[Wash_loss_disallowed_], ";
            }


            if (columns.Contains("Federal_tax_withheld_"))
            {
                baseSql += "[Federal_tax_withheld_], ";
                trailingSql += "[Federal_tax_withheld_], ";
            }


            if (columns.Contains("QOF_"))
            {
                baseSql += "[QOF_], ";
                trailingSql += "[QOF_], ";
            }


            if (columns.Contains("Collectibles_"))
            {
                baseSql += "[Collectibles_], ";
                trailingSql += "[Collectibles_], ";
            }


            if (columns.Contains("Applicable_checkbox_"))
            {
                baseSql += "[Applicable_checkbox_], ";
                trailingSql += "[Applicable_checkbox_], ";
            }


            if (columns.Contains("basis_reported_toIRS_"))
            {
                baseSql += "[basis_reported_toIRS_], ";
                trailingSql += "[basis_reported_toIRS_], ";
            }


            if (columns.Contains("Recipient_email_"))
            {
                baseSql += "[Recipient_email_], ";
                trailingSql += "[Recipient_email_], ";
            }


            if (columns.Contains("Recipient_phone_"))
            {
                baseSql += "[Recipient_phone_], ";
                trailingSql += "[Recipient_phone_], ";
            }


            if (columns.Contains("PAYERS_name1_"))
            {
                baseSql += "[PAYERS_name1_], ";
                trailingSql += "[PAYERS_name1_], ";
            }


            if (columns.Contains("PAYERS_street_address1_"))
            {
                baseSql += "[PAYERS_street_address1_], ";
                trailingSql += "[PAYERS_street_address1_], ";
            }


            if (columns.Contains("PAYERS_street_address2_"))
            {
                baseSql += "[PAYERS_street_address2_], ";
                trailingSql += "[PAYERS_street_address2_], ";
            }


            if (columns.Contains("LENDERS_email_"))
            {
                baseSql += "[LENDERS_email_], ";
                trailingSql += "[LENDERS_email_], ";
            }


            if (columns.Contains("PAYERS_state_"))
            {
                baseSql += "[PAYERS_state_], ";
                trailingSql += "[PAYERS_state_], ";
            }


            if (columns.Contains("PAYERS_country_"))
            {
                baseSql += "[PAYERS_country_], ";
                trailingSql += "[PAYERS_country_], ";
            }


            if (columns.Contains("PAYERS_telephone_number_"))
            {
                baseSql += "[PAYERS_telephone_number_], ";
                trailingSql += "[PAYERS_telephone_number_], ";
            }


            if (columns.Contains("Short_term_gain_or_loss_"))
            {
                baseSql += "[Short_term_gain_or_loss_], ";
                trailingSql += "[Short_term_gain_or_loss_], ";
            }


            if (columns.Contains("Long_term_gain_or_loss_"))
            {
                baseSql += "[Long_term_gain_or_loss_], ";
                trailingSql += "[Long_term_gain_or_loss_], ";
            }


            if (columns.Contains("Ordinary_"))
            {
                baseSql += "[Ordinary_], ";
                trailingSql += "[Ordinary_], ";
            }


            if (columns.Contains("Gross_proceeds_"))
            {
                baseSql += "[Gross_proceeds_], ";
                trailingSql += "[Gross_proceeds_], ";
            }


            if (columns.Contains("Net_proceeds_"))
            {
                baseSql += "[Net_proceeds_], ";
                trailingSql += "[Net_proceeds_], ";
            }

            // Both lists end with ", ", so the last two characters are cut before joining. With
            // VOID_ as the only table-type column besides Id, the result is INSERT INTO
            // [Forms2023].[1099-B] ([Id], [VOID_]) SELECT [Id], [VOID_] FROM @rows.
            baseSql = baseSql.Substring(0, baseSql.Length - 2);
            trailingSql = trailingSql.Substring(0, trailingSql.Length - 2);
            string sql = baseSql + trailingSql + " FROM @rows";
            return sql;
        }


        private string GetUpdateSql()
        {
            List<string> properties = GetTableParameterColumnNames("Forms2023", "1099-B_tbl");
            HashSet<string> columns = new HashSet<string>();
            foreach (string prop in properties)
            {
                columns.Add(prop);
            }

            string baseSql = "UPDATE a SET ";
            // The join on Id limits the update to rows that already exist. Items without a stored
            // row change nothing and raise no error.
            string middleSql = " FROM [Forms2023].[1099-B] a INNER JOIN @rows b ";
            string tailSql = "ON a.[Id] = b.Id";

            if (columns.Contains("VOID_"))
            {
                baseSql += "a.[VOID_] = b.[VOID_], ";
            }


            if (columns.Contains("CORRECTED_"))
            {
                baseSql += "a.[CORRECTED_] = b.[CORRECTED_], ";
            }


            if (columns.Contains("PAYERS_city_"))
            {
                baseSql += "a.[PAYERS_city_] = b.[PAYERS_city_], ";
            }


            if (columns.Contains("PAYERS_postal_code_"))
            {
                baseSql += "a.[PAYERS_postal_code_] = b.[PAYERS_postal_code_], ";
            }


            // The plain and encrypted TIN columns are set together. Switching encryption on or off
            // therefore rewrites both, leaving no earlier copy behind in the other column.
            if (columns.Contains("PAYERS_TIN_"))
            {
                baseSql += "a.[PAYERS_TIN_] = b.[PAYERS_TIN_], ";
                baseSql += "a.[PAYERS_TIN__enc] = b.[PAYERS_TIN__enc], ";
            }


            if (columns.Contains("RECIPIENTS_TIN_"))
            {
                baseSql += "a.[RECIPIENTS_TIN_] = b.[RECIPIENTS_TIN_], ";
                baseSql += "a.[RECIPIENTS_TIN__enc] = b.[RECIPIENTS_TIN__enc], ";
            }


            if (columns.Contains("RECIPIENTS_name1_"))
            {
                baseSql += "a.[RECIPIENTS_name1_] = b.[RECIPIENTS_name1_], ";
            }


            if (columns.Contains("RECIPIENTS_name2_"))
            {
                baseSql += "a.[RECIPIENTS_name2_] = b.[RECIPIENTS_name2_], ";
            }


            if (columns.Contains("RECIPIENTS_address1_"))
            {
                baseSql += "a.[RECIPIENTS_address1_] = b.[RECIPIENTS_address1_], ";
            }


            if (columns.Contains("RECIPIENTS_address2_"))
            {
                baseSql += "a.[RECIPIENTS_address2_] = b.[RECIPIENTS_address2_], ";
            }


            if (columns.Contains("RECIPIENTS_city_"))
            {
                baseSql += "a.[RECIPIENTS_city_] = b.[RECIPIENTS_city_], ";
            }


            if (columns.Contains("RECIPIENTS_state_"))
            {
                baseSql += "a.[RECIPIENTS_state_] = b.[RECIPIENTS_state_], ";
            }


            if (columns.Contains("RECIPIENTS_country_"))
            {
                baseSql += "a.[RECIPIENTS_country_] = b.[RECIPIENTS_country_], ";
            }


            if (columns.Contains("RECIPIENTS_ZIP_"))
            {
                baseSql += "a.[RECIPIENTS_ZIP_] = b.[RECIPIENTS_ZIP_], ";
            }


            if (columns.Contains("FATCA_filiing_requirement_"))
            {
                baseSql += "a.[FATCA_filiing_requirement_] = b.[FATCA_filiing_requirement_], ";
            }


            if (columns.Contains("_2nd_TIN_not_"))
            {
                baseSql += "a.[_2nd_TIN_not_] = b.[_2nd_TIN_not_], ";
            }


            if (columns.Contains("State_identification_a_"))
            {
                baseSql += "a.[State_identification_a_] = b.[State_identification_a_], ";
            }


            if (columns.Contains("State_tax_withheld_a_"))
            {
                baseSql += "a.[State_tax_withheld_a_] = b.[State_tax_withheld_a_], ";
            }


            if (columns.Contains("State_identification_b_"))
            {
                baseSql += "a.[State_identification_b_] = b.[State_identification_b_], ";
            }


            if (columns.Contains("State_tax_withheld_b_"))
            {
                baseSql += "a.[State_tax_withheld_b_] = b.[State_tax_withheld_b_], ";
            }


            if (columns.Contains("Account_number_"))
            {
                baseSql += "a.[Account_number_] = b.[Account_number_], ";
            }


            if (columns.Contains("CUSIP_number_"))
            {
                baseSql += "a.[CUSIP_number_] = b.[CUSIP_number_], ";
            }


            if (columns.Contains("Cost_other_basis_"))
            {
                baseSql += "a.[Cost_other_basis_] = b.[Cost_other_basis_], ";
            }


            if (columns.Contains("Profit_loss_closed_contracts_"))
            {
                baseSql += "a.[Profit_loss_closed_contracts_] = b.[Profit_loss_closed_contracts_], ";
            }


            if (columns.Contains("loss_open_contracts_17_"))
            {
                baseSql += "a.[loss_open_contracts_17_] = b.[loss_open_contracts_17_], ";
            }


            if (columns.Contains("loss_open_contracts_18_"))
            {
                baseSql += "a.[loss_open_contracts_18_] = b.[loss_open_contracts_18_], ";
            }


            if (columns.Contains("Aggregate_profit_loss_contracts_"))
            {
                baseSql += "a.[Aggregate_profit_loss_contracts_] = b.[Aggregate_profit_loss_contracts_], ";
            }


            if (columns.Contains("Bartering_"))
            {
                baseSql += "a.[Bartering_] = b.[Bartering_], ";
            }


            if (columns.Contains("noncovered_security_"))
            {
                baseSql += "a.[noncovered_security_] = b.[noncovered_security_], ";
            }


            if (columns.Contains("loss_not_allowed_1d_"))
            {
                baseSql += "a.[loss_not_allowed_1d_] = b.[loss_not_allowed_1d_], ";
            }


            if (columns.Contains("Proceeds_"))
            {
                baseSql += "a.[Proceeds_] = b.[Proceeds_], ";
            }


            if (columns.Contains("Date_sold_"))
            {
                baseSql += "a.[Date_sold_] = b.[Date_sold_], ";
            }


            if (columns.Contains("State_name2_"))
            {
                baseSql += "a.[State_name2_] = b.[State_name2_], ";
            }


            if (columns.Contains("State_name1_"))
            {
                baseSql += "a.[State_name1_] = b.[State_name1_], ";
            }


            if (columns.Contains("Date_acquired_"))
            {
                baseSql += "a.[Date_acquired_] = b.[Date_acquired_], ";
            }


            if (columns.Contains("Description_property_"))
            {
                baseSql += "a.[Description_property_] = b.[Description_property_], ";
            }


            if (columns.Contains("Accrued_market_discount_"))
            {
                baseSql += "a.[Accrued_market_discount_] = b.[Accrued_market_discount_], ";
            }


            if (columns.Contains("Wash_loss_disallowed_"))
            {
                baseSql += "a.[Wash_loss_disallowed_] = b.[Wash_loss_disallowed_], ";
            }


            if (columns.Contains("Federal_tax_withheld_"))
            {
                baseSql += "a.[Federal_tax_withheld_] = b.[Federal_tax_withheld_], ";
            }


            if (columns.Contains("QOF_"))
            {
                baseSql += "a.[QOF_] = b.[QOF_], ";
            }


            if (columns.Contains("Collectibles_"))
            {
                baseSql += "a.[Collectibles_] = b.[Collectibles_], ";
            }


            if (columns.Contains("Applicable_checkbox_"))
            {
                baseSql += "a.[Applicable_checkbox_] = b.[Applicable_checkbox_], ";
            }


            if (columns.Contains("basis_reported_toIRS_"))
            {
                baseSql += "a.[basis_reported_toIRS_] = b.[basis_reported_toIRS_], ";
            }


            if (columns.Contains("Recipient_email_"))
            {
                baseSql += "a.[Recipient_email_] = b.[Recipient_email_], ";
            }


            if (columns.Contains("Recipient_phone_"))
            {
                baseSql += "a.[Recipient_phone_] = b.[Recipient_phone_], ";
            }


            if (columns.Contains("PAYERS_name1_"))
            {
                baseSql += "a.[PAYERS_name1_] = b.[PAYERS_name1_], ";
            }


            if (columns.Contains("PAYERS_street_address1_"))
            {
                baseSql += "a.[PAYERS_street_address1_] = b.[PAYERS_street_address1_], ";
            }


            if (columns.Contains("PAYERS_street_address2_"))
            {
                baseSql += "a.[PAYERS_street_address2_] = b.[PAYERS_street_address2_], ";
            }


            if (columns.Contains("LENDERS_email_"))
            {
                baseSql += "a.[LENDERS_email_] = b.[LENDERS_email_], ";
            }


            if (columns.Contains("PAYERS_state_"))
            {
                baseSql += "a.[PAYERS_state_] = b.[PAYERS_state_], ";
            }


            if (columns.Contains("PAYERS_country_"))
            {
                baseSql += "a.[PAYERS_country_] = b.[PAYERS_country_], ";
            }


            if (columns.Contains("PAYERS_telephone_number_"))
            {
                baseSql += "a.[PAYERS_telephone_number_] = b.[PAYERS_telephone_number_], ";
            }


            if (columns.Contains("Short_term_gain_or_loss_"))
            {
                baseSql += "a.[Short_term_gain_or_loss_] = b.[Short_term_gain_or_loss_], ";
            }


            if (columns.Contains("Long_term_gain_or_loss_"))
            {
                baseSql += "a.[Long_term_gain_or_loss_] = b.[Long_term_gain_or_loss_], ";
            }


            if (columns.Contains("Ordinary_"))
            {
                baseSql += "a.[Ordinary_] = b.[Ordinary_], ";
            }


            if (columns.Contains("Gross_proceeds_"))
            {
                baseSql += "a.[Gross_proceeds_] = b.[Gross_proceeds_], ";
            }


            if (columns.Contains("Net_proceeds_"))
            {
                baseSql += "a.[Net_proceeds_] = b.[Net_proceeds_], ";
            }

            // Cuts the trailing ", " from the last assignment. With VOID_ as the only other
            // column, the result is UPDATE a SET a.[VOID_] = b.[VOID_] FROM [Forms2023].[1099-B] a
            // INNER JOIN @rows b ON a.[Id] = b.Id.
            baseSql = baseSql.Substring(0, baseSql.Length - 2);
            string sql = baseSql + middleSql + tailSql;
            return sql;
        }

        private string GetSelectSql()
        {
            List<string> properties = GetTableParameterColumnNames("Forms2023", "1099-B_tbl");
            HashSet<string> columns = new HashSet<string>();
            foreach (string prop in properties)
            {
                columns.Add(prop);
            }

            // Id is always selected because FindDataObjectUsingDataRow needs it to find the object
            // for each row.
            string baseSql = "SELECT a.[Id], ";
            string middleSql = " FROM [Forms2023].[1099-B] a INNER JOIN @rows b ";
            string tailSql = "ON a.[Id] = b.Id";

            if (columns.Contains("VOID_"))
            {
                baseSql += "a.[VOID_], ";
            }


            if (columns.Contains("CORRECTED_"))
            {
                baseSql += "a.[CORRECTED_], ";
            }


            if (columns.Contains("PAYERS_city_"))
            {
                baseSql += "a.[PAYERS_city_], ";
            }


            if (columns.Contains("PAYERS_postal_code_"))
            {
                baseSql += "a.[PAYERS_postal_code_], ";
            }


            // Both TIN columns are fetched so that FillObjectFromDataRow can fall back to the
            // encrypted one when the plain one is blank.
            if (columns.Contains("PAYERS_TIN_"))
            {
                baseSql += "a.[PAYERS_TIN_], ";
                baseSql += "a.[PAYERS_TIN__enc], ";
            }


            if (columns.Contains("RECIPIENTS_TIN_"))
            {
                baseSql += "a.[RECIPIENTS_TIN_], ";
                baseSql += "a.[RECIPIENTS_TIN__enc], ";
            }


            if (columns.Contains("RECIPIENTS_name1_"))
            {
                baseSql += "a.[RECIPIENTS_name1_], ";
            }


            if (columns.Contains("RECIPIENTS_name2_"))
            {
                baseSql += "a.[RECIPIENTS_name2_], ";
            }


            if (columns.Contains("RECIPIENTS_address1_"))
            {
                baseSql += "a.[RECIPIENTS_address1_], ";
            }


            if (columns.Contains("RECIPIENTS_address2_"))
            {
                baseSql += "a.[RECIPIENTS_address2_], ";
            }


            if (columns.Contains("RECIPIENTS_city_"))
            {
                baseSql += "a.[RECIPIENTS_city_], ";
            }


            if (columns.Contains("RECIPIENTS_state_"))
            {
                baseSql += "a.[RECIPIENTS_state_], ";
            }


            if (columns.Contains("RECIPIENTS_country_"))
            {
                baseSql += "a.[RECIPIENTS_country_], ";
            }


            if (columns.Contains("RECIPIENTS_ZIP_"))
            {
                baseSql += "a.[RECIPIENTS_ZIP_], ";
            }


            if (columns.Contains("FATCA_filiing_requirement_"))
            {
                baseSql += "a.[FATCA_filiing_requirement_], ";
            }


            if (columns.Contains("_2nd_TIN_not_"))
            {
                baseSql += "a.[_2nd_TIN_not_], ";
            }


            if (columns.Contains("State_identification_a_"))
            {
                baseSql += "a.[State_identification_a_], ";
            }


            if (columns.Contains("State_tax_withheld_a_"))
            {
                baseSql += "a.[State_tax_withheld_a_], ";
            }


            if (columns.Contains("State_identification_b_"))
            {
                baseSql += "a.[State_identification_b_], ";
            }


            if (columns.Contains("State_tax_withheld_b_"))
            {
                baseSql += "a.[State_tax_withheld_b_], ";
            }


            if (columns.Contains("Account_number_"))
            {
                baseSql += "a.[Account_number_], ";
            }


            if (columns.Contains("CUSIP_number_"))
            {
                baseSql += "a.[CUSIP_number_], ";
            }


            if (columns.Contains("Cost_other_basis_"))
            {
                baseSql += "a.[Cost_other_basis_], ";
            }


            if (columns.Contains("Profit_loss_closed_contracts_"))
            {
                baseSql += "a.[Profit_loss_closed_contracts_], ";
            }


            if (columns.Contains("loss_open_contracts_17_"))
            {
                baseSql += "a.[loss_open_contracts_17_], ";
            }


            if (columns.Contains("loss_open_contracts_18_"))
            {
                baseSql += "a.[loss_open_contracts_18_], ";
            }


            if (columns.Contains("Aggregate_profit_loss_contracts_"))
            {
                baseSql += "a.[Aggregate_profit_loss_contracts_], ";
            }


            if (columns.Contains("Bartering_"))
            {
                baseSql += "a.[Bartering_], ";
            }


            if (columns.Contains("noncovered_security_"))
            {
                baseSql += "a.[noncovered_security_], ";
            }


            if (columns.Contains("loss_not_allowed_1d_"))
            {
                baseSql += "a.[loss_not_allowed_1d_], ";
            }


            if (columns.Contains("Proceeds_"))
            {
                baseSql += "a.[Proceeds_], ";
            }


            if (columns.Contains("Date_sold_"))
            {
                baseSql += "a.[Date_sold_], ";
            }


            if (columns.Contains("State_name2_"))
            {
                baseSql += "a.[State_name2_], ";
            }


            if (columns.Contains("State_name1_"))
            {
                baseSql += "a.[State_name1_], ";
            }


            if (columns.Contains("Date_acquired_"))
            {
                baseSql += "a.[Date_acquired_], ";
            }


            if (columns.Contains("Description_property_"))
            {
                baseSql += "a.[Description_property_], ";
            }


            if (columns.Contains("Accrued_market_discount_"))
            {
                baseSql += "a.[Accrued_market_discount_], ";
            }


            if (columns.Contains("Wash_loss_disallowed_"))
            {
                baseSql += "a.[Wash_loss_disallowed_], ";
            }


            if (columns.Contains("Federal_tax_withheld_"))
            {
                baseSql += "a.[Federal_tax_withheld_], ";
            }


            if (columns.Contains("QOF_"))
            {
                baseSql += "a.[QOF_], ";
            }


            if (columns.Contains("Collectibles_"))
            {
                baseSql += "a.[Collectibles_], ";
            }


            if (columns.Contains("Applicable_checkbox_"))
            {
                baseSql += "a.[Applicable_checkbox_], ";
            }


            if (columns.Contains("basis_reported_toIRS_"))
            {
                baseSql += "a.[basis_reported_toIRS_], ";
            }


            if (columns.Contains("Recipient_email_"))
            {
                baseSql += "a.[Recipient_email_], ";
            }


            if (columns.Contains("Recipient_phone_"))
            {
                baseSql += "a.[Recipient_phone_], ";
            }


            if (columns.Contains("PAYERS_name1_"))
            {
                baseSql += "a.[PAYERS_name1_], ";
            }


            if (columns.Contains("PAYERS_street_address1_"))
            {
                baseSql += "a.[PAYERS_street_address1_], ";
            }


            if (columns.Contains("PAYERS_street_address2_"))
            {
                baseSql += "a.[PAYERS_street_address2_], ";
            }


            if (columns.Contains("LENDERS_email_"))
            {
                baseSql += "a.[LENDERS_email_], ";
            }


            if (columns.Contains("PAYERS_state_"))
            {
                baseSql += "a.[PAYERS_state_], ";
            }


            if (columns.Contains("PAYERS_country_"))
            {
                baseSql += "a.[PAYERS_country_], ";
            }


            if (columns.Contains("PAYERS_telephone_number_"))
            {
                baseSql += "a.[PAYERS_telephone_number_], ";
            }


            if (columns.Contains("Short_term_gain_or_loss_"))
            {
                baseSql += "a.[Short_term_gain_or_loss_], ";
            }


            if (columns.Contains("Long_term_gain_or_loss_"))
            {
                baseSql += "a.[Long_term_gain_or_loss_], ";
            }


            if (columns.Contains("Ordinary_"))
            {
                baseSql += "a.[Ordinary_], ";
            }


            if (columns.Contains("Gross_proceeds_"))
            {
                baseSql += "a.[Gross_proceeds_], ";
            }


            if (columns.Contains("Net_proceeds_"))
            {
                baseSql += "a.[Net_proceeds_], ";
            }

            // Drops the last ", ". With VOID_ as the only other column, this gives SELECT a.[Id],
            // a.[VOID_] FROM [Forms2023].[1099-B] a INNER JOIN @rows b ON a.[Id] = b.Id.
            baseSql = baseSql.Substring(0, baseSql.Length - 2);
            string sql = baseSql + middleSql + tailSql;
            return sql;
        }

        private string GetDeleteSql()
        {
            string baseSql = "DELETE a ";
            string middleSql = "FROM [Forms2023].[1099-B] a INNER JOIN @rows b ";
            string tailSql = "ON a.[Id] = b.Id";
            string sql = baseSql + middleSql + tailSql;
            return sql;
        }

        /// <summary>
        /// Returns the column names of a user-defined table type in declaration order. The first
        /// call that finds at least one column stores the list in the static cache; after that the
        /// list is returned for any schemaName and tableTypeName without a query. The returned list
        /// is the cached instance itself, so all callers share it.
        /// </summary>
        public List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName)
        {
            // A non-empty cache short-circuits everything, including any use of the connection, so
            // after the first successful lookup this works even on an instance whose connection
            // was never set.
            if (_tableColumnNames.Count != 0)
            {
                return _tableColumnNames;
            }

            // Before the cache is filled, this needs the connection from SetConnection. The
            // connection is opened here if closed and left open.
            if (_connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }

            List<string> columnNames = new List<string>();
            // Joins sys.table_types to sys.columns on the type's table object, and to sys.schemas
            // for the schema name. Ordering by column_id returns the columns in their declared
            // order, which GetDataIntoTableValue relies on.
            string sql =
                "SELECT c.name AS ColumnName\r\n                FROM sys.table_types tt\r\n                \tINNER JOIN sys.columns c" +
                " ON c.object_id = tt.type_table_object_id\r\n                \tINNER JOIN sys.schemas s" +
                " ON tt.schema_id=s.schema_id\r\n                WHERE tt.name=@tableTypeName\r\n                \tAND" +
                " s.name=@schemaName\r\n                \tORDER BY tt.name, c.column_id";
            using (SqlCommand command = new SqlCommand())
            {
                if (_transaction != null)
                {
                    command.Transaction = _transaction;
                }

                command.Connection = this._connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                // Both names are sent as command parameters rather than being spliced into the
                // query text.
                command.Parameters.AddWithValue("tableTypeName", tableTypeName);
                command.Parameters.AddWithValue("schemaName", schemaName);

                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    DataTable dt = dataSet.Tables[0];
                    foreach (DataRow row in dt.Rows)
                    {
                        columnNames.Add(row["ColumnName"].ToString());
                    }
                }
            }

            // An empty result leaves the cache looking unfilled, so the next call queries again.
            _tableColumnNames=columnNames;
            return columnNames;
        }


        #endregion

        /// <summary>
        /// Declares a callback type that receives a SqlParameterCollection and one I_1099_B record.
        /// </summary>
        private delegate void SetSqlParameters(SqlParameterCollection parameters, I_1099_B data);
    }
}
