// One short example for each library: Examples.exe copier | types | licences CONTEXT
using System;
using System.Windows.Forms;
using ClipboardManager;
using PeltaVex.CodeSpecificTypes;
using ZALTADOR.General.Validation;
using ZALTADOR.Rocket.Features;

namespace Examples
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string job = args.Length > 0 ? args[0] : "";
            if (job == "copier")
            {
                Clipboard.SetDataObject(new DataObject(Copier.Format.Name, new Copier(Copier.CopierTypes.FlowChartDrawer)));
                Copier copier = (Copier)Clipboard.GetData(Copier.Format.Name);
                Console.WriteLine("CopierType: " + copier.CopierType + "; format: " + Copier.Format.Name + " (id " + Copier.Format.Id + ")");
            }
            else if (job == "types")
            {
                Console.WriteLine("None: '" + CodeSpecificTypes.None + "'");
                Console.WriteLine("GenericStatement: '" + CodeSpecificTypes.GenericStatement + "'");
                Console.WriteLine("GenericCompositeStatement: '" + CodeSpecificTypes.GenericCompositeStatement + "'");
                Console.WriteLine("BracketedStatement: '" + CodeSpecificTypes.BracketedStatement + "'");
            }
            else if (job == "licences")
            {
                Validator.Context = args.Length > 1 ? args[1] : "";
                Validator.ChangeLicense();
                Validator.ViewLicenses();
                try
                {
                    FeatureSet featureSet = Validator.GetFeatureSet();
                    Console.WriteLine("KeyType: " + featureSet.KeyType + "; UserEmail: " + featureSet.UserEmail);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
                }
            }
            else
                Console.WriteLine("Usage: Examples.exe copier | types | licences CONTEXT");
        }
    }
}
