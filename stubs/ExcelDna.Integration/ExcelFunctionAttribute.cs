// A stand-in for Excel-DNA's ExcelFunctionAttribute (ExcelDna.Integration), which is not served by
// the package registry. Excel-DNA reads it to register a static method as a worksheet function;
// here it only carries the description.
using System;

namespace ExcelDna.Integration
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Description { get; set; }
    }
}
