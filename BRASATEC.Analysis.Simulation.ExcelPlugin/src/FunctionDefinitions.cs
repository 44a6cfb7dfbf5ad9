/*
 * Runs a Randomized First Choice share simulation from Excel over one row of product sums and
 * returns the adjusted shares as a comma-separated string. RFC keeps one simulation method in
 * static fields and rebuilds it only after a failure or when the include mask, respondent count,
 * attribute model cells or coded options differ from the previous call. FromCells turns the
 * worksheet block describing the attribute model into an AttributeModel during that rebuild.
 * GetShare pulls a single value back out of the string RFC returns. The nested Exercise passes
 * only the none flag to the simulation factory, and its other members throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint;
using System.Globalization;

namespace BRASATEC.Analysis.Simulation.ExcelPlugin
{
    public class FunctionDefinitions
    {
        /// <summary>
        /// Stays null until the first successful rebuild and again after a failed call; recalc is
        /// forced while it is null.
        /// </summary>
        private static ISimulationMethod rfc = null;
        /// <summary>
        /// These four fields hold the inputs of the last rebuild, and RFC compares each new
        /// argument with them to decide whether rfc must be rebuilt; currentrespcount starts at -1
        /// and rfc starts null, so the first call always rebuilds.
        /// </summary>
        private static bool[] currentmask = null;
        private static object[,] currentattmodel = null;
        private static double[,] currentcodedoptions = null;
        private static int currentrespcount = -1;
        /// <summary>
        /// Serializes the AdjustShares calls on the shared rfc instance; the rebuild steps above it
        /// run outside this lock.
        /// </summary>
        private static object sharelock = new object();

        [ExcelDna.Integration.ExcelFunction(Description = "Runs Randomized First Choice on the specified product sums")]
        static public object RFC(string id, double[,] cells, double[,] options, double[,] codedoptions, double[,] includes, object[,] attmodel, bool noneoption, int respcount)
        {
            // Any exception sets rfc to null, so the next call rebuilds, and the exception message
            // is returned as the cell value in place of the share string.
            try
            {
                // cells must be a single row holding one product sum per column.
                if (cells.RowCount() != 1)
                    throw new Exception("The input array cannot contain more than 1 row.");

                bool recalc = rfc == null;
                // Only the first row of includes is read, and a nonzero entry marks the product as
                // included; for example, includes {1, 0, 1} gives mask {true, false, true}.
                bool[] mask = new bool[includes.ColumnCount()];
                for (int i = 0; i < mask.Length; i++)
                    mask[i] = includes[0, i] != 0;

                // Each input that differs is stored before the rebuild, so the next call compares
                // against the values that were actually used.
                if (currentmask == null || !mask.CompareTo(currentmask))
                {
                    currentmask = mask.Copy();
                    recalc = true;
                }

                if (respcount != currentrespcount)
                {
                    currentrespcount = respcount;
                    recalc = true;
                }

                if (currentattmodel == null || !attmodel.CompareTo(currentattmodel))
                {
                    currentattmodel = attmodel.Copy();
                    recalc = true;
                }

                if (currentcodedoptions == null || !codedoptions.CompareTo(currentcodedoptions))
                {
                    currentcodedoptions = codedoptions.Copy();
                    recalc = true;
                }

                if (recalc)
                {
                    // When noneoption is set, the none alternative is taken to be the last mask
                    // entry, so it takes part only if that last include cell is nonzero; with
                    // includes ending in 0, useNone is false.
                    bool useNone = noneoption ? mask.Last() : false;

                    AttributeModel workingattmodel = FromCells(attmodel);
                    ConjointScenarioSettings settings = new ConjointScenarioSettings();

                    // Every non-price attribute gets correlated error; for example, attributes
                    // brand, size and price with only price flagged give {0, 1}.
                    List<int> nonpriceindices = new List<int>();
                    for (int i = 0; i < workingattmodel.AttributeCount; i++)
                        if (!workingattmodel.GetAttributeIsPrice(i))
                            nonpriceindices.Add(i);

                    settings.RFCSettings.AttributesUsingCorrelatedError = nonpriceindices.ToArray();

                    rfc = SimulationMethodFactory.Create(SimulationMethod.RFC, new Exercise(noneoption), workingattmodel, useNone, settings);

                    // Exact zeros in options are replaced with the smallest positive double, so no
                    // option entry reaches Initialize as exactly zero; this changes the caller's
                    // options array in place.
                    for (int i = 0; i < options.RowCount(); i++)
                        for (int j = 0; j < options.ColumnCount(); j++)
                            if (options[i, j] == 0.0)
                                options[i, j] = double.Epsilon;

                    // The mask is cut to the row count of options through Truncate, while
                    // codedoptions is masked with the full mask.
                    rfc.Initialize(options.ToJaggedMatrix().Mask(mask.Truncate(options.RowCount())),
                                    codedoptions.ToJaggedMatrix().Mask(mask),
                                    respcount,
                                    1.0,
                                    false);
                }

                // The sums are masked down to the included products, adjusted in place by
                // AdjustShares, and then unmasked back to the full column width.
                double[] productsums = new double[cells.ColumnCount()];

                for (int i = 0; i < productsums.Length; i++)
                    productsums[i] = cells[0, i];

                productsums = productsums.Mask(mask);

                lock (sharelock)
                {
                    rfc.AdjustShares(id, 1.0, ref productsums);
                }

                // The invariant culture writes '.' as the decimal separator, so a locale that uses
                // ',' cannot collide with the join separator; GetShare parses with the same
                // culture.
                return string.Join(",", productsums.Unmask(mask).Select(x => x.ToString(CultureInfo.InvariantCulture)).ToArray());
            }
            catch (Exception e) { rfc = null; return e.Message; }
        }

        /// <summary>
        /// idx is a zero-based position in the string RFC produced; for example, "0.25,0.75" with
        /// idx 1 gives 0.75. An out-of-range idx throws, and so does an error message in place of
        /// shares.
        /// </summary>
        static public double GetShare(string shares, int idx)
        {
            return Convert.ToDouble(shares.Split(',')[idx], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The layout is read top to bottom with cellidx. Cell [0,0] holds the attribute count.
        /// Each attribute then has one row: level count in column 1, coding method in 2, numeric
        /// flag in 3, price flag in 4 and name in 5. Level rows follow for categorical attributes
        /// only, then a row with the interaction count in column 0, then one row per interaction.
        /// For example, two attributes where only the first is categorical with 3 levels put the
        /// levels in rows 3–5 and the interaction count in row 6.
        /// </summary>
        static private AttributeModel FromCells(object[,] cells)
        {
            AttributeModel workingattmodel = new AttributeModel();

            int attcount = Convert.ToInt32(cells[0, 0]);
            int[] levcounts = new int[attcount];
            int cellidx = 1;

            for (int i = 0; i < attcount; i++)
            {
                levcounts[i] = Convert.ToInt32(cells[cellidx, 1]);

                AttributeCodingMethod codingMethod = Convert.ToString(cells[cellidx, 2]).FromString<AttributeCodingMethod>();
                bool numeric = Convert.ToBoolean(cells[cellidx, 3]);
                bool price = Convert.ToBoolean(cells[cellidx, 4]);
                string attname = Convert.ToString(cells[cellidx, 5]);

                workingattmodel.AddAttribute(attname, numeric ? VariableDataType.Numeric : VariableDataType.Character, codingMethod, AttributeRankOrder.NotRank, price);
                cellidx++;
            }

            // Level counts are read for every attribute, but level rows are consumed only for
            // categorical ones, so non-categorical attributes must have no level rows in the
            // block.
            for (int i = 0; i < attcount; i++)
                if (workingattmodel.GetAttributeCodingMethod(i) == AttributeCodingMethod.Categorical)
                    for (int j = 0; j < levcounts[i]; j++)
                    {
                        // Level name is taken from column 2 and level value from column 3 of each
                        // level row.
                        string levname = Convert.ToString(cells[cellidx, 2]);
                        double levval = Convert.ToDouble(cells[cellidx, 3]);

                        workingattmodel.AddAttributeLevel(i, levname, levval);
                        cellidx++;
                    }

            // The post-increment moves cellidx past the count row, so the interaction rows start
            // on the next row.
            int numberofinteractions = Convert.ToInt32(cells[cellidx++, 0]);

            for (int i = 0; i < numberofinteractions; i++)
            {
                // Each interaction row gives two attribute indices in columns 0 and 1.
                workingattmodel.AddInteraction(Convert.ToInt32(cells[cellidx, 0]), Convert.ToInt32(cells[cellidx, 1]));
                cellidx++;
            }

            return workingattmodel;
        }

        /// <summary>
        /// Carries the none flag into SimulationMethodFactory.Create; reading or setting any member
        /// other than NoneParameter throws NotImplementedException.
        /// </summary>
        private class Exercise : IConjointExerciseInfo
        {
            public bool NoneParameter { get; private set; }

            public Exercise(bool none)
            {
                this.NoneParameter = none;
            }

            #region Interface members
            public IAttributeInfo AttributeInfo
            {
                get { throw new NotImplementedException(); }
            }

            public IConditionalPriceInfo ConditionalPriceInfo
            {
                get { throw new NotImplementedException(); }
            }

            public bool ExcludeProhibitionsFromSearch
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public string ExerciseLabel
            {
                get { throw new NotImplementedException(); }
            }

            public IHoldoutTaskInfo HoldoutTaskInfo
            {
                get { throw new NotImplementedException(); }
            }

            public IConditionalPriceInfo LocalConditionalPriceInfo
            {
                get { throw new NotImplementedException(); }
            }

            public IHoldoutTaskInfo LocalHoldoutTaskInfo
            {
                get { throw new NotImplementedException(); }
            }

            public IProhibitedCombinationInfo LocalProhibitionInfo
            {
                get { throw new NotImplementedException(); }
            }

            public IProhibitedCombinationInfo ProhibitionInfo
            {
                get { throw new NotImplementedException(); }
            }

            public IEnumerable<ConjointScenario> Scenarios
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public bool ShareExponent
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public bool ShareRFCSettings
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public bool ShareSoPSettings
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public bool ShowErrorForProhibitions
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public bool ShowRFCAttributeCorrelatedErrorWarning
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public IUtilityRunManager UtilityManager
            {
                get { throw new NotImplementedException(); }
            }
            #endregion
        }
    }
}
