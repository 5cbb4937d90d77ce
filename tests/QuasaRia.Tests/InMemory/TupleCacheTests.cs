using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data;
using QuasaRia.Core.Engine.InMemory;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Tuples;
using Xunit;

namespace QuasaRia.Tests.InMemory
{
    /// <summary>
    /// The tuple cache as the engine's ConsolidatingTupleCache drives it: fill, prepare, look up, consolidate.
    /// </summary>
    [Collection("IocContainer")]
    public class TupleCacheTests
    {
        private readonly DataDimension region = new DataDimension { UniqueName = "[Region]" };
        private readonly DataDimension product = new DataDimension { UniqueName = "[Product]" };

        public TupleCacheTests()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging().AddTransient<IOldLogger, QuasaRiaLoggerToMicrosoftLogging>();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        private Member M(Dimension d, string name) => new DimensionMember { Dimension = d, UniqueName = d.UniqueName + ".[" + name + "]" };

        private static TypedOlapTuple<Member> T(params Member[] members) => new TypedOlapTuple<Member>(members);

        [Fact]
        public void StoredValuesAreSummedOverLeftOutDimensionsAndConsolidated()
        {
            var cache = new TupleCache(new Dimension[] { region, product });
            cache.BulkAdd(new List<TupleValue>
            {
                new TupleValue(T(M(region, "North"), M(product, "Bikes")), new Variant(2m)),
                new TupleValue(T(M(region, "North"), M(product, "Cars")), new Variant(3m)),
                new TupleValue(T(M(region, "South"), M(product, "Bikes")), new Variant(7m)),
            });
            cache.Add(new TupleValue(T(M(region, "South"), M(product, "Cars")), new Variant(1m)), true);
            cache.PrepareForRetrieval();

            Assert.Equal(3m, cache.ValueForTuple(T(M(region, "North"), M(product, "Cars")), true));
            Assert.Equal(8m, cache.ValueForTuple(T(M(region, "South")), true));
            Assert.Equal(7m, cache.ValueForTuple(T(M(region, "South")), false));
            Assert.Null(cache.ValueForTuple(T(M(region, "West")), true));

            var byRegion = cache.DatasetConsolidatedOn(product).ToDictionary(r => r.Tuple.Single().UniqueName, r => r.Value.GetValueAsDecimal());
            Assert.Equal(new Dictionary<string, decimal> { ["[Region].[North]"] = 5m, ["[Region].[South]"] = 8m }, byRegion);

            cache.RemoveRowsIncludingTuples(new[] { T(M(region, "North")) });
            Assert.Null(cache.ValueForTuple(T(M(region, "North")), true));
            Assert.Equal(2, cache.FullCacheDump().Rows.Count);
        }

        [Fact]
        public void TupleOfUnstoredDimensionIsRefusedAndLookupsNeedPreparing()
        {
            var cache = new TupleCache(new Dimension[] { region });
            var time = new DataDimension { UniqueName = "[Time]" };

            Assert.Throws<TupleCacheException>(() => cache.Add(new TupleValue(T(M(time, "2024")), new Variant(1m)), false));
            cache.Add(new TupleValue(T(M(region, "North")), new Variant(1m)), false);
            Assert.Throws<TupleCacheException>(() => cache.ValueForTuple(T(M(region, "North")), true));
        }

        [Fact]
        public void MemberAfterARefusedTupleIsStoredAndFound()
        {
            var cache = new TupleCache(new Dimension[] { region });
            var time = new DataDimension { UniqueName = "[Time]" };

            // North is given ID 1 before the tuple is refused, so South's first row carries ID 2.
            Assert.Throws<TupleCacheException>(() => cache.Add(new TupleValue(T(M(region, "North"), M(time, "2024")), new Variant(1m)), false));
            cache.Add(new TupleValue(T(M(region, "South")), new Variant(2m)), false);
            cache.PrepareForRetrieval();

            Assert.Equal(2m, cache.ValueForTuple(T(M(region, "South")), true));
        }
    }
}
