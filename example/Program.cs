// The start: does the host's part for the toolbox, as ArcGIS would. It registers the toolbox,
// finds its factory through the GP function factories category, and runs ClassifyFrag with the
// command line's arguments:
//   <input grid> <window size> <edge bias> <output frag> [<output pf>] [<output pff>]
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using LandFragTools;

class Program
{
    static int Main(string[] args)
    {
        // Register the toolbox as regasm does on install.
        Assembly toolbox = typeof(LandFragToolsFactory).Assembly;
        // Reflection picks the one static method of the factory that carries
        // ComRegisterFunctionAttribute; Single throws if there is none or more than one, so the
        // factory must keep exactly one registration method.
        MethodInfo register = typeof(LandFragToolsFactory)
            .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(m => m.IsDefined(typeof(ComRegisterFunctionAttribute)));
        // The key passed in has the form HKEY_CLASSES_ROOT\CLSID\{guid}, built from the factory's
        // ClassId, which is what the registration method is given when the assembly is registered.
        register.Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\CLSID\{" + LandFragToolsFactory.ClassId + "}" });

        // Find the factories of the category by their CLSID.
        IGPFunctionFactory factory = null;
        foreach (string key in GPFunctionFactories.Keys)
        {
            // Cutting from the last '{' leaves "{guid}" with its braces, which Guid.Parse accepts;
            // for HKEY_CLASSES_ROOT\CLSID\{X} this gives {X}.
            Guid clsid = Guid.Parse(key.Substring(key.LastIndexOf('{')));
            // The class is looked up only among the toolbox assembly's types, so a registered key
            // whose GUID names no type there makes Single throw. After the loop, factory holds the
            // factory of the last key visited, and stays null if the category is empty.
            factory = (IGPFunctionFactory)Activator.CreateInstance(toolbox.GetTypes().Single(t => t.GUID == clsid));
            Console.WriteLine("Toolbox: " + factory.Name);
            IEnumGPName names = factory.GetFunctionNames();
            // Next returns null once the names are used up, which ends the loop.
            for (IGPName name = names.Next(); name != null; name = names.Next())
                Console.WriteLine("  Tool: " + name.Name + " (" + name.DisplayName + ")");
        }

        // If no factory was found, factory is still null here and this call throws.
        IGPFunction tool = factory.GetFunction("ClassifyFrag");
        if (!tool.IsLicensed())
        {
            Console.WriteLine(tool.DisplayName + " is not licensed.");
            return 1;
        }
        IArray parameters = tool.ParameterInfo;
        // Arguments fill the parameters by position, so their order must follow the tool's
        // parameter list; parameters past the last argument keep the value they already had.
        for (int index = 0; index < args.Length; index++)
            ((IGPParameter)parameters.get_Element(index)).Value.SetAsText(args[index]);

        var environment = new GPEnvironmentManagerClass();
        IGPMessages messages = tool.Validate(parameters, true, environment);
        Console.WriteLine("Validate:");
        // Message i is read as the message of parameter i, so the name printed on an ok line is
        // only right while validation gives one message per parameter, in parameter order.
        for (int index = 0; index < messages.Count; index++)
        {
            IGPMessage message = messages.GetMessage(index);
            Console.WriteLine(message.Type == esriGPMessageType.esriGPMessageTypeEmpty
                ? "  " + ((IGPParameterEdit3)parameters.get_Element(index)).Name + ": ok"
                : "  Error: " + message.Description);
        }
        // Both Error and Abort severities are at or above Error, so either one stops the run
        // before Execute.
        if (messages.MaxSeverity >= esriGPMessageSeverity.esriGPMessageSeverityError)
            return 1;

        // A fresh list keeps the validation messages out of what Execute reports.
        messages = new GPMessagesClass();
        tool.Execute(parameters, new CancelTrackerClass(), environment, messages);
        Console.WriteLine("Execute:");
        // Empty messages are skipped, so only the messages Execute actually wrote are printed.
        for (int index = 0; index < messages.Count; index++)
            if (messages.GetMessage(index).Type != esriGPMessageType.esriGPMessageTypeEmpty)
                Console.WriteLine("  " + messages.GetMessage(index).Type + ": " + messages.GetMessage(index).Description);

        foreach (MapLayer layer in Map.Layers)
        {
            Console.WriteLine("Layer: " + layer.Name + ", " + layer.Path);
            // A layer without a unique-value renderer gives null here, and the loop condition then
            // prints only its name line.
            RasterUniqueValueRenderer legend = layer.Renderer as RasterUniqueValueRenderer;
            for (int index = 0; legend != null && index < legend.get_ClassCount(0); index++)
            {
                // Every class symbol is cast to ISimpleFillSymbol, so a symbol of another kind
                // would throw here.
                IRgbColor color = ((ISimpleFillSymbol)legend.get_Symbol(0, index)).Color;
                Console.WriteLine("  " + legend.get_Value(0, index) + " " + legend.get_Label(0, index)
                    + " RGB(" + color.Red + ", " + color.Green + ", " + color.Blue + ")");
            }
        }
        // Exit code 0 means the run went through; 1 is returned when the tool is unlicensed or
        // validation found an error.
        return 0;
    }
}
