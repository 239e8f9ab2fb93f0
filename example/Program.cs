using System;
using System.Reflection;
using KCSNetEditionServiceSetupTool;

namespace InstallerHost
{
    /// <summary>
    /// Does what the installer does with the custom action library: creates IISManageTool, calls
    /// one public method with the installer's property values and prints the result.
    /// Usage: InstallerHost.exe METHOD [ARG...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: InstallerHost.exe METHOD [ARG...]");
                return 2;
            }

            IISManageTool tool = new IISManageTool();
            MethodInfo method = typeof(IISManageTool).GetMethod(args[0]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = Convert.ChangeType(args[i + 1], parameters[i].ParameterType);
            }

            object result = method.Invoke(tool, values);
            if (method.ReturnType != typeof(void))
            {
                Console.WriteLine(result);
            }
            return 0;
        }
    }
}
