/*
 * Checks the message layer without a server. ConverPack and CreatePack build request rows from the
 * pack layouts. DatagramPack, Datagram and MessageDataResolver carry an XmlDataSet to bytes, back
 * to XML, and then into XmlDataSet, ParamaterDictionary and DataSet forms. AssertField compares
 * the key, declared type and value of one field.
 */
using System.Data;
using System.IO;
using Xunit;
using Zalrilia.Apis.CommBiz;
using Zalrilia.Apis.Data.CommResponse;
using Zalrilia.Communication;
using Zalrilia.Messages;

namespace Zalrilia.Apis.Tests
{
    /// <summary>
    /// The request packs the first commit builds, and the message model they travel in.
    /// </summary>
    public class MessageTests
    {
        private static void AssertField(XmlFieldValue field, string key, FieldValueType type, object value)
        {
            Assert.Equal(key, field.Key);
            Assert.Equal(type, field.Type);
            Assert.Equal(value, field.Value);
        }

        [Fact]
        public void PacksFollowTheCreatePackLayouts()
        {
            ConverPack pack = new ConverPack();
            // The multi-line history row has six fields in layout order, and EndTime, left unset,
            // is sent as an empty string.
            XmlDataRow row = pack.ReqHisQuoteMultiLineToRow(new ReqHisQuoteMultiLine
            {
                ExchangeId = "81", GoodsCode = "00700", Type = "w", DataLen = "10", StartTime = "2026-12-10 09:00:00"
            });
            Assert.Equal(6, row.Count);
            AssertField(row[0], "ExchangeId", FieldValueType.Short, "81");
            AssertField(row[1], "GoodsCode", FieldValueType.String, "00700");
            // Values stay the strings they were given, even where the declared type is Short or
            // Int, as with Type "w".
            AssertField(row[2], "Type", FieldValueType.Short, "w");
            AssertField(row[3], "DataLen", FieldValueType.Int, "10");
            AssertField(row[4], "StartTime", FieldValueType.Int, "2026-12-10 09:00:00");
            AssertField(row[5], "EndTime", FieldValueType.Int, "");

            // values stop the row early; a null value is sent empty
            XmlDataSet set = pack.BuildXmlDataSet(CreatePack.CreateRequestPack(PackType.RequestXXDL), "3027", "81", null);
            Assert.Equal(3, set.Primary.Count);
            AssertField(set.Primary[0], "FuncCode", FieldValueType.Int, "3027");
            AssertField(set.Primary[2], "SecCode", FieldValueType.String, "");
            Assert.Null(set.Primary["Start"]);
        }

        [Fact]
        public void DataSetCrossesTheWireUnchanged()
        {
            XmlDataRow primary = new XmlDataRow();
            primary.Add(new XmlFieldValue("RetCode", FieldValueType.Int, 1));
            primary.Add(new XmlFieldValue("Hq", FieldValueType.String, "81_0_1_1_0"));
            // This constructor takes the value before the type, unlike the two fields above.
            primary.Add(new XmlFieldValue("Price", "12.50", FieldValueType.MoneyCount));
            XmlDataSet set = new XmlDataSet(primary);
            XmlDataTable table = new XmlDataTable("Rows");
            XmlDataRow row = new XmlDataRow();
            row.Add(new XmlFieldValue("Name", FieldValueType.String, "黄金 <&>"));
            // A Long field holding non-numeric text must survive the round trip as text.
            row.Add(new XmlFieldValue("Lot", FieldValueType.Long, "not a number"));
            table.Add(row);
            set.Add(table);

            DatagramPack pack = new DatagramPack();
            pack.SetFunctionTag(2);
            pack.SetFunctionTag2(4041);
            pack.SetDataSet(set);
            // Reading the bytes back gives one datagram with both tags, and a second Read on the
            // spent stream returns null.
            MemoryStream wire = new MemoryStream(pack.MakeDatagramByDataSet().ToBytes());
            Datagram datagram = Datagram.Read(wire);
            Assert.Equal(2, datagram.Tag);
            Assert.Equal(4041, datagram.Tag2);
            Assert.Null(Datagram.Read(wire));

            string xml = MessageDataResolver.FromDatagram(datagram);
            XmlDataSet back = MessageDataResolver.ToXmlDataSet(xml);
            // Int and MoneyCount fields come back typed, as 1 and 12.50m, while the mismatched
            // Long field stays a string.
            AssertField(back.Primary[0], "RetCode", FieldValueType.Int, 1);
            AssertField(back.Primary[2], "Price", FieldValueType.MoneyCount, 12.50m);
            AssertField(back[0][0]["Name"], "Name", FieldValueType.String, "黄金 <&>");
            AssertField(back[0][0]["Lot"], "Lot", FieldValueType.Long, "not a number");

            ParamaterDictionary content = MessageDataResolver.ToParamaterDictionary(xml);
            // RetCode 1, read back through the dictionary, casts to LogOnState.Success. A key that
            // is not present gives null.
            Assert.Equal(LogOnState.Success, (LogOnState)content["RetCode"]);
            Assert.Null(content["Missing"]);

            DataSet data = XmlDataSet.ToDataSet(back);
            Assert.Equal("黄金 <&>", data.Tables[0].Rows[0]["Name"]);
            // Null input, an empty XML string and an empty Datagram are each expected to yield
            // null instead of throwing.
            Assert.Null(XmlDataSet.ToDataSet(null));
            Assert.Null(MessageDataResolver.ToXmlDataSet(""));
            Assert.Null(MessageDataResolver.FromDatagram(new Datagram()));
        }
    }
}
