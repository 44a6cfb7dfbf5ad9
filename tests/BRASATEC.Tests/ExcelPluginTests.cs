/*
 * Tests the add-in's RFC worksheet function and its GetShare reader on a small three-product
 * market built by helpers. Rfc turns option rows and an includes row into the matrices RFC takes,
 * adding a coded None row when asked. Shares then reads each alternative's share out of the
 * returned string. The tests check share arithmetic, the effect of product similarity and of the
 * None flag, and the error strings returned for bad ranges. By reading the private static rfc
 * field, they also check when the built simulator is reused and when it is rebuilt.
 */
using System;
using System.Linq;
using System.Reflection;
using BRASATEC.Analysis.Simulation.ExcelPlugin;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The add-in keeps its simulator in static fields, so these tests stay in one class, which
    /// xunit runs one test at a time.
    /// </summary>
    public class ExcelPluginTests
    {
        /// <summary>
        /// Brand and Size are categorical, Price is linear and the price attribute.
        /// </summary>
        private static object[,] AttributeModel(bool sizeIsPrice = false)
        {
            // The leading 3 matches the three attribute rows that follow, in the order Brand,
            // Size, Price. Each of those rows gives a level count, a coding method name, two flags
            // and a label. Level rows then give a label and a value for Brand's three levels and
            // Size's two, and a final row holds 0. The fifth cell of the Size row is where
            // sizeIsPrice marks Size as a price attribute.
            return new object[,]
            {
                { 3, null, null, null, null, null },
                { null, 3, "Categorical", false, false, "Brand" },
                { null, 2, "Categorical", false, sizeIsPrice, "Size" },
                { null, 3, "Linear", true, true, "Price" },
                { null, null, "A", 1.0, null, null },
                { null, null, "B", 2.0, null, null },
                { null, null, "C", 3.0, null, null },
                { null, null, "Small", 1.0, null, null },
                { null, null, "Large", 2.0, null, null },
                { 0, null, null, null, null, null },
            };
        }

        /// <summary>
        /// Products as Brand, Size and Price values; the coded options add a row for None.
        /// </summary>
        private static string Rfc(string id, double[] utilities, double[,] options, double[] includes, bool none, object[,] attmodel = null)
        {
            // Wraps the flat includes array as a single 1 × n worksheet row before passing it on.
            return Rfc(id, utilities, options, Row(includes), none, attmodel);
        }

        private static string Rfc(string id, double[] utilities, double[,] options, double[,] includes, bool none, object[,] attmodel = null)
        {
            // Each option row is Brand level, Size level and Price. The coded matrix keeps those
            // three columns and adds a fourth that is 1 only in the extra None row. For
            // ThreeProducts this gives four rows, the last being {0, 0, 0, 1}.
            int products = options.GetLength(0);
            double[,] coded = new double[products + 1, 4];
            for (int p = 0; p < products; p++)
                for (int a = 0; a < 3; a++)
                    coded[p, a] = options[p, a];
            coded[products, 3] = 1;
            // Without None the extra row is cut off, which leaves three rows whose fourth column
            // is all zero.
            if (!none)
                coded = Rows(coded, products);
            // The options are cloned so that the shared static ThreeProducts array enters every
            // call with the same values, whatever RFC does with its argument. The default
            // attribute model is used unless a test passes its own.
            return (string)FunctionDefinitions.RFC(id, Row(utilities), (double[,])options.Clone(), coded, includes, attmodel ?? AttributeModel(), none, 10);
        }

        private static double[,] Row(double[] values)
        {
            double[,] row = new double[1, values.Length];
            for (int i = 0; i < values.Length; i++)
                row[0, i] = values[i];
            return row;
        }

        private static double[,] Rows(double[,] matrix, int count)
        {
            double[,] rows = new double[count, matrix.GetLength(1)];
            // Array.Copy walks a rectangular array in row-major order, so copying count × columns
            // elements takes exactly the first count rows. For the 4 × 4 coded matrix and count 3
            // that is 12 elements.
            Array.Copy(matrix, rows, count * matrix.GetLength(1));
            return rows;
        }

        private static double[] Shares(string shares, int count)
        {
            // Asks GetShare for indices 0 through count − 1, so count must not exceed the number
            // of alternatives in the result, or GetShare throws as the bad-range test shows.
            return Enumerable.Range(0, count).Select(i => FunctionDefinitions.GetShare(shares, i)).ToArray();
        }

        /// <summary>
        /// Brand level, Size level and price for three products; products 1 and 3 share a Size.
        /// </summary>
        private static readonly double[,] ThreeProducts = { { 1, 1, 1.99 }, { 2, 2, 2.49 }, { 3, 1, 2.99 } };

        [Fact]
        public void Rfc_GivesSharesThatSumToOneAndZeroToExcludedProducts()
        {
            // Utilities run over the products and then None. The includes row leaves out product 2
            // (index 1) and None (index 3).
            string result = Rfc("R1", new[] { 0.5, 0.2, -0.1, 0.0 }, ThreeProducts, new double[] { 1, 0, 1, 0 }, true);
            double[] shares = Shares(result, 4);
            Assert.Equal(1.0, shares.Sum(), 9);
            Assert.Equal(0.0, shares[1]);
            Assert.Equal(0.0, shares[3]);
            Assert.True(shares[0] > 0 && shares[2] > 0);
            // The same inputs with the same id reproduce the string exactly, while a different id
            // changes it.
            Assert.Equal(result, Rfc("R1", new[] { 0.5, 0.2, -0.1, 0.0 }, ThreeProducts, new double[] { 1, 0, 1, 0 }, true));
            Assert.NotEqual(result, Rfc("R2", new[] { 0.5, 0.2, -0.1, 0.0 }, ThreeProducts, new double[] { 1, 0, 1, 0 }, true));
            // Only the first row of a taller includes range counts.
            Assert.Equal(result, Rfc("R1", new[] { 0.5, 0.2, -0.1, 0.0 }, ThreeProducts, new double[,] { { 1, 0, 1, 0 }, { 1, 1, 1, 1 } }, true));
        }

        [Fact]
        public void Rfc_GivesAHigherShareToAHigherUtility()
        {
            // There is no None alternative here, so three utilities and three includes are passed.
            double[] shares = Shares(Rfc("R1", new[] { 1.5, 0.5, 0.0 }, ThreeProducts, new double[] { 1, 1, 1 }, false), 3);
            Assert.True(shares[0] > shares[1]);
            Assert.True(shares[1] > shares[2]);
        }

        [Fact]
        public void Rfc_AnExactCopyTakesItsShareMostlyFromItsTwin()
        {
            // The first two products have the same Brand, Size and Price, so with equal utilities
            // the only thing that sets them apart is being copies.
            double[,] twins = { { 1, 1, 1.99 }, { 1, 1, 1.99 }, { 2, 2, 1.99 } };
            double[] shares = Shares(Rfc("R1", new[] { 0.3, 0.3, 0.3 }, twins, new double[] { 1, 1, 1 }, false), 3);
            Assert.Equal(shares[0], shares[1], 1);
            // Plain logit would give each a third.
            Assert.True(shares[2] > 0.4, "the unlike product got " + shares[2]);
        }

        [Fact]
        public void Rfc_GivesTheNoneAlternativeAShareOnlyWhenItsFlagIsSet()
        {
            // Only None has a positive utility, so it should take the largest share while it is
            // included.
            double[] utilities = { 0.0, 0.0, 0.0, 2.0 };
            double[] withNone = Shares(Rfc("R1", utilities, ThreeProducts, new double[] { 1, 1, 1, 1 }, true), 4);
            Assert.True(withNone[3] > withNone[0]);
            Assert.Equal(1.0, withNone.Sum(), 9);
            double[] noneOff = Shares(Rfc("R1", utilities, ThreeProducts, new double[] { 1, 1, 1, 0 }, true), 4);
            Assert.Equal(0.0, noneOff[3]);
            Assert.Equal(1.0, noneOff.Sum(), 9);
        }

        [Fact]
        public void Rfc_RebuildsItsMethodWhenTheModelOrIncludesChange()
        {
            // The private static field that holds the built simulator is read through reflection,
            // so the test can see whether a call reused it or replaced it.
            FieldInfo method = typeof(FunctionDefinitions).GetField("rfc", BindingFlags.Static | BindingFlags.NonPublic);
            double[] utilities = { 0.3, 0.3, 0.3 };
            double[,] twins = { { 1, 1, 1.99 }, { 1, 1, 1.99 }, { 2, 2, 1.99 } };
            string correlated = Rfc("R1", utilities, twins, new double[] { 1, 1, 1 }, false);
            object built = method.GetValue(null);
            Assert.Equal(correlated, Rfc("R1", utilities, twins, new double[] { 1, 1, 1 }, false));
            // An identical second call returns the same string and keeps the same simulator
            // object.
            Assert.Same(built, method.GetValue(null));

            // Size as a price attribute gets no correlated error, so the unlike product loses
            // some of its advantage.
            string priced = Rfc("R1", utilities, twins, new double[] { 1, 1, 1 }, false, AttributeModel(sizeIsPrice: true));
            Assert.NotSame(built, method.GetValue(null));
            Assert.True(Shares(priced, 3)[2] < Shares(correlated, 3)[2]);

            built = method.GetValue(null);
            // Excluding product 2 while the model stays unchanged still forces a new simulator.
            Rfc("R1", utilities, twins, new double[] { 1, 0, 1 }, false, AttributeModel(sizeIsPrice: true));
            Assert.NotSame(built, method.GetValue(null));
        }

        [Fact]
        public void Rfc_AndGetShare_ReportBadRanges()
        {
            // Utilities given as two rows make RFC return an error message instead of a share
            // string.
            object result = FunctionDefinitions.RFC("R1", new double[2, 3], (double[,])ThreeProducts.Clone(), new double[3, 4], new double[,] { { 1, 1, 1 } }, AttributeModel(), false, 10);
            Assert.Equal("The input array cannot contain more than 1 row.", result);
            string shares = Rfc("R1", new[] { 0.1, 0.2, 0.3 }, ThreeProducts, new double[] { 1, 1, 1 }, false);
            // Three products give shares 0 to 2, so index 3 is out of range, and the error message
            // from above cannot be parsed as shares.
            Assert.Throws<IndexOutOfRangeException>(() => FunctionDefinitions.GetShare(shares, 3));
            Assert.Throws<FormatException>(() => FunctionDefinitions.GetShare((string)result, 0));

            // A failed rebuild is tried again on the next call, not skipped for the last simulator.
            object[,] badModel = AttributeModel();
            // Brand's coding method cell becomes a name that is not a coding method, so the build
            // fails.
            badModel[1, 2] = "Nonsense";
            string failed = Rfc("R1", new[] { 0.1, 0.2, 0.3 }, ThreeProducts, new double[] { 1, 1, 1 }, false, badModel);
            Assert.Equal("'Nonsense' is not a AttributeCodingMethod.", failed);
            // The second call returns the same message, which shows the failed build was attempted
            // again rather than an earlier simulator being used.
            Assert.Equal(failed, Rfc("R1", new[] { 0.1, 0.2, 0.3 }, ThreeProducts, new double[] { 1, 1, 1 }, false, badModel));
        }
    }
}
