using System;
using QuasaRia.Core.Data;
using Xunit;

namespace QuasaRia.Tests.Data
{
    public class VariantTests
    {
        [Fact]
        public void ValuesConvertBetweenTypes()
        {
            Assert.Equal(VariantType.Integer, new Variant(42).DataType);
            Assert.Equal(42.5m, new Variant("42.5").GetValueAsDecimal());
            Assert.Equal(VariantType.Decimal, (new Variant(1) + new Variant(0.5m)).DataType);
            Assert.Equal(typeof(long), VariantType.Integer.ToDotNetType());
            Assert.Equal(VariantType.Date, typeof(DateTime).ToVariantType());
            Assert.Equal(258, new Variant(new byte[] { 1, 2 }).GetValueAsInteger());
        }

        [Fact]
        public void DivisionByZeroGivesAnError()
        {
            Variant result = new Variant(1) / new Variant(0);

            Assert.True(result.HasError);
        }
    }
}
