using System;
using BRASATEC.Analysis.Simulation.ExcelPlugin;

namespace ExcelHost
{
    /// <summary>
    /// Does Excel's part for a simulator workbook: builds the ranges the workbook passes, calls
    /// RFC once per respondent and GetShare once per product, and prints the shares.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // The attribute model in FromCells' layout: the attribute count, a row per attribute
            // (levels, coding, numeric, price, name), level rows (name, value) of the categorical
            // attributes, and the interaction count.
            object[,] attmodel =
            {
                { 3, null, null, null, null, null },
                { null, 3, "Categorical", false, false, "Brand" },
                { null, 2, "Categorical", false, false, "Size" },
                { null, 3, "Linear", true, true, "Price" },
                { null, null, "Acme", 1.0, null, null },
                { null, null, "Globex", 2.0, null, null },
                { null, null, "Initech", 3.0, null, null },
                { null, null, "Small", 1.0, null, null },
                { null, null, "Large", 2.0, null, null },
                { 0, null, null, null, null, null },
            };
            string[] products = { "Acme Small $1.99", "Globex Large $2.49", "Initech Small $2.99", "Acme Large $2.49" };
            // A row per product, a column per attribute: the value of the product's level.
            double[,] options =
            {
                { 1, 1, 1.99 },
                { 2, 2, 2.49 },
                { 3, 1, 2.99 },
                { 1, 2, 2.49 },
            };
            // A row per product and one for None: Brand coded by two columns, Size by one, Price
            // by its value, and the None column.
            double[,] codedoptions =
            {
                { 1, 0, -1, 1.99, 0 },
                { 0, 1, 1, 2.49, 0 },
                { -1, -1, -1, 2.99, 0 },
                { 1, 0, 1, 2.49, 0 },
                { 0, 0, 0, 0, 1 },
            };
            // Every product and the None alternative take part.
            double[,] includes = { { 1, 1, 1, 1, 1 } };
            // The total utility of each product and of None, one row per respondent.
            double[][] utilities =
            {
                new[] { 1.2, 0.4, -0.3, 0.9, 0.0 },
                new[] { -0.5, 1.6, 0.2, 0.1, 0.3 },
                new[] { 0.3, 0.2, 1.1, 0.4, -0.8 },
            };

            for (int r = 0; r < utilities.Length; r++)
            {
                double[,] cells = new double[1, utilities[r].Length];
                for (int i = 0; i < utilities[r].Length; i++)
                    cells[0, i] = utilities[r][i];
                string shares = (string)FunctionDefinitions.RFC("R" + (r + 1), cells, options, codedoptions, includes, attmodel, true, utilities.Length);
                Console.WriteLine("Respondent {0}: RFC = {1}", r + 1, shares);
                double total = 0;
                for (int i = 0; i <= products.Length; i++)
                {
                    double share = FunctionDefinitions.GetShare(shares, i);
                    total += share;
                    Console.WriteLine("  {0,-20} {1,8:P2}", i < products.Length ? products[i] : "None", share);
                }
                Console.WriteLine("  {0,-20} {1,8:P2}", "Total", total);
            }
        }
    }
}
