/*
 * Exercises the generated 1099-B database operations against a fresh in-process database per test,
 * built by running the form's schema script. Each test gets its operations object through the
 * attribute on `_1099_B`, connects it, and drives Insert, Select, Update and Delete with lists of
 * records. Select fills in objects that carry only an Id, so `Fresh` and the field-by-field
 * comparison over `I_1099_B` properties do most of the checking. The tests cover round trips,
 * culture-independent storage, TIN encryption, the required SetConnection call, duplicate Ids,
 * failing statements and batching.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using Xunit;

namespace Forms2023.Tests
{
    public class DatabaseTests
    {
        private class HostConnection : IDatabaseConnection
        {
            public SqlConnection Connection { get; set; }

            public SqlTransaction Transaction { get; set; }
        }

        /// <summary>
        /// A new database with the schema run batch by batch, as a host runs it.
        /// </summary>
        private static HostConnection NewDatabase()
        {
            // A new Guid in the connection string gives each test its own database, because a
            // connection finds its database by connection string.
            SqlConnection connection = new SqlConnection("Server=localhost;Database=test-" + Guid.NewGuid());
            connection.Open();
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FireFormData", "Forms2023", "1099-B.sql"));
            // The pattern matches a line holding only GO, which separates batches and is not SQL
            // itself. Blank pieces are dropped, so a trailing GO runs no empty command.
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
            {
                using (SqlCommand command = new SqlCommand { Connection = connection, CommandText = batch })
                {
                    command.ExecuteNonQuery();
                }
            }
            return new HostConnection { Connection = connection };
        }

        private static IDatabaseOperations Operations(HostConnection connection)
        {
            // The operations type is whatever the attribute on `_1099_B` names. Activator needs a
            // parameterless constructor on it, and SetConnection must come before any other call.
            Type type = typeof(_1099_B).GetCustomAttribute<DataOperationClassAttribute>().Type;
            IDatabaseOperations operations = (IDatabaseOperations)Activator.CreateInstance(type);
            operations.SetConnection(connection);
            return operations;
        }

        /// <summary>
        /// The same property list both fills records in `FullRecord` and compares them in the
        /// round-trip test, so every interface property is checked.
        /// </summary>
        private static readonly PropertyInfo[] Fields = typeof(I_1099_B).GetProperties();

        /// <summary>
        /// A record with every field set.
        /// </summary>
        private static _1099_B FullRecord(long id)
        {
            _1099_B record = new _1099_B();
            for (int i = 0; i < Fields.Length; i++)
            {
                PropertyInfo p = Fields[i];
                // Each value depends on the Id or the property's index, so two records and two
                // fields never match by chance. For example, with Id 2 a string property X gets
                // "2X". At index 3 a decimal gets 1003.25 and a date gets 4 January 2023. Booleans
                // are true at even indexes. Properties of other types stay unset.
                if (p.PropertyType == typeof(string))
                {
                    p.SetValue(record, id + p.Name);
                }
                else if (p.PropertyType == typeof(decimal?))
                {
                    p.SetValue(record, (decimal?)(1000.25m + i));
                }
                else if (p.PropertyType == typeof(DateTime?))
                {
                    p.SetValue(record, (DateTime?)new DateTime(2023, 1, 1).AddDays(i));
                }
                else if (p.PropertyType == typeof(bool?))
                {
                    p.SetValue(record, (bool?)(i % 2 == 0));
                }
            }
            // Id is set after the loop, so the record always has the requested key.
            record.Id = id;
            return record;
        }

        /// <summary>
        /// Records holding only an Id, in the order Select is expected to fill them.
        /// </summary>
        private static List<object> Fresh(params long[] ids)
        {
            return ids.Select(id => (object)new _1099_B { Id = id }).ToList();
        }

        [Fact]
        public void RecordsRoundTripThroughInsertSelectUpdateDelete()
        {
            IDatabaseOperations operations = Operations(NewDatabase());
            List<object> records = new List<object> { FullRecord(1), FullRecord(2) };
            Assert.True(operations.Insert(records).Success);

            List<object> fetched = Fresh(1, 2);
            Assert.True(operations.Select(fetched).Success);
            for (int i = 0; i < 2; i++)
            {
                foreach (PropertyInfo p in Fields)
                {
                    Assert.Equal(p.GetValue(records[i]), p.GetValue(fetched[i]));
                }
            }

            // Setting `Proceeds_` to null checks that Update writes a null through rather than
            // keeping the stored amount.
            _1099_B changed = FullRecord(2);
            changed.RECIPIENTS_name2_ = "Changed";
            changed.Proceeds_ = null;
            Assert.True(operations.Update(new List<object> { changed }).Success);
            Assert.True(operations.Delete(new List<object> { FullRecord(1) }).Success);

            fetched = Fresh(1, 2);
            Assert.True(operations.Select(fetched).Success);
            // Record 1 was deleted, so Select leaves its object unfilled and its name stays null.
            Assert.Null(((_1099_B)fetched[0]).RECIPIENTS_name2_);
            Assert.Equal("Changed", ((_1099_B)fetched[1]).RECIPIENTS_name2_);
            Assert.Null(((_1099_B)fetched[1]).Proceeds_);
        }

        [Fact]
        public void AmountsAndDatesStoreTheSameUnderADayFirstCommaCulture()
        {
            IDatabaseOperations operations = Operations(NewDatabase());
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes 1500.25 as "1500,25" and puts the day first in dates. A value formatted
            // through the current culture would therefore store or parse differently, and these
            // asserts would fail.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(operations.Insert(new List<object> { Records.Valid(1) }).Success);
                List<object> fetched = Fresh(1);
                Assert.True(operations.Select(fetched).Success);
                Assert.Equal(1500.25m, ((_1099_B)fetched[0]).Proceeds_);
                Assert.Equal(new DateTime(2022, 3, 1), ((_1099_B)fetched[0]).Date_acquired_);
            }
            finally
            {
                // Restoring in finally keeps the changed culture from reaching later tests even
                // when an assert fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TinsAreEncryptedAtRestAndNeedDecryptToComeBack()
        {
            HostConnection connection = NewDatabase();
            IDatabaseOperations writer = Operations(connection);
            // Select sends the fresh objects through encrypt too, with their null TINs.
            writer.SetEncryptionMethods(tin => tin == null ? null : "enc:" + new string(tin.Reverse().ToArray()), null);
            Assert.True(writer.Insert(new List<object> { Records.Valid(7) }).Success);

            List<object> withoutDecrypt = Fresh(7);
            writer.Select(withoutDecrypt);
            // Without a decrypt method the stored cipher is not returned, and both TINs come back
            // as empty strings.
            Assert.Equal("", ((_1099_B)withoutDecrypt[0]).PAYERS_TIN_);
            Assert.Equal("", ((_1099_B)withoutDecrypt[0]).RECIPIENTS_TIN_);

            // A second operations object on the same connection has only decrypt. The stored text
            // is "enc:" plus the reversed TIN, so dropping four characters and reversing again
            // gives back the original.
            IDatabaseOperations reader = Operations(connection);
            reader.SetEncryptionMethods(null, cipher => new string(cipher.Substring(4).Reverse().ToArray()));
            List<object> decrypted = Fresh(7);
            reader.Select(decrypted);
            Assert.Equal("12-3456789", ((_1099_B)decrypted[0]).PAYERS_TIN_);
            Assert.Equal("123-45-6789", ((_1099_B)decrypted[0]).RECIPIENTS_TIN_);
        }

        [Fact]
        public void OperationBeforeSetConnectionThrows()
        {
            // No SetConnection call was made. Assert.Throws needs exactly Exception here, not a
            // subclass.
            Exception e = Assert.Throws<Exception>(() => new _1099_B_DatabaseOperations().Insert(new List<object> { Records.Valid() }));
            Assert.Equal("SetConnection must be called before other methods", e.Message);
        }

        [Fact]
        public void DuplicateIdThrowsBeforeAnySqlRuns()
        {
            IDatabaseOperations operations = Operations(NewDatabase());
            operations.Insert(new List<object> { Records.Valid(1) });

            _1099_B renamed = Records.Valid(1);
            renamed.RECIPIENTS_name2_ = "Renamed";
            // Two records in one call share Id 1. The ArgumentException comes before any SQL runs,
            // so the stored name below is still "Doe".
            Assert.Throws<ArgumentException>(() => operations.Update(new List<object> { renamed, Records.Valid(1) }));

            List<object> fetched = Fresh(1);
            operations.Select(fetched);
            Assert.Equal("Doe", ((_1099_B)fetched[0]).RECIPIENTS_name2_);
        }

        [Fact]
        public void FailingStatementComesBackWithItsSql()
        {
            IDatabaseOperations operations = Operations(NewDatabase());
            operations.Insert(new List<object> { Records.Valid(1) });

            // The repeated key makes the statement fail. The failure comes back in the result with
            // the SQL that failed instead of being thrown.
            DatabaseOperationResult result = operations.Insert(new List<object> { Records.Valid(1) });
            Assert.False(result.Success);
            Assert.Contains("PRIMARY KEY", result.Exception.Message);
            Assert.StartsWith("INSERT INTO [Forms2023].[1099-B] ([Id], ", result.Sql);
        }

        [Fact]
        public void ThousandRecordsOrMoreGoInGroupsOfFiveHundred()
        {
            IDatabaseOperations operations = Operations(NewDatabase());
            // A thousand records split into two full groups of 500 and all arrive.
            long[] first = Enumerable.Range(1, 1000).Select(i => (long)i).ToArray();
            Assert.True(operations.Insert(first.Select(id => (object)Records.Valid(id)).ToList()).Success);
            List<object> fetched = Fresh(first);
            operations.Select(fetched);
            Assert.All(fetched, f => Assert.Equal("Doe", ((_1099_B)f).RECIPIENTS_name2_));

            // The record at index 700 repeats a stored Id, so the second group of 500 fails whole
            // while the first and third arrive.
            long[] second = Enumerable.Range(2001, 1200).Select(i => (long)i).ToArray();
            List<object> records = second.Select(id => (object)Records.Valid(id)).ToList();
            ((_1099_B)records[700]).Id = 5;
            Assert.False(operations.Insert(records).Success);

            fetched = Fresh(second);
            operations.Select(fetched);
            List<int> arrived = Enumerable.Range(0, 1200).Where(i => ((_1099_B)fetched[i]).RECIPIENTS_name2_ != null).ToList();
            // Indexes 0 to 499 and 1000 to 1199 arrived. The whole group from 500 to 999 is
            // missing, because record 700 reused Id 5 from the first insert.
            Assert.Equal(Enumerable.Range(0, 500).Concat(Enumerable.Range(1000, 200)), arrived);
        }
    }
}
