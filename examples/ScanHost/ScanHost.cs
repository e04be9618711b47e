// Does the scanning host's part, and no more: calls the PDFOpns function named by the first argument with the
// remaining arguments converted to that function's parameter types, and prints what it returns.
// CombineToPDF takes its pages as <file>:<page no> arguments.
using System;
using System.Linq;
using PDFUtility;

static class ScanHost
{
    static void Main(string[] args)
    {
        var values = args.Skip(1).ToArray();
        var method = typeof(PDFOpns).GetMethods().First(m => m.Name == args[0] && (m.Name == "CombineToPDF"
            || (m.GetParameters().Count(p => !p.IsOptional) <= values.Length && values.Length <= m.GetParameters().Length)));
        object[] parameters = method.Name == "CombineToPDF"
            ? new object[] { values.Select(v => new PDFPage { PageName = v.Substring(0, v.LastIndexOf(':')), PageNo = int.Parse(v.Substring(v.LastIndexOf(':') + 1)) }).ToList() }
            : method.GetParameters().Select(p => p.Position < values.Length ? Convert.ChangeType(values[p.Position], p.ParameterType) : p.DefaultValue).ToArray();
        var result = method.Invoke(null, parameters);
        if (method.ReturnType != typeof(void))
            Console.WriteLine(result);
    }
}
