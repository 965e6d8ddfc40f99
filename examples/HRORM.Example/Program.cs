using SoldeVex.ZentaRa.Extended.HR.ORM.BusinessComponent.New;
using SoldeVex.ZentaRa.Product.HR.DataContract.HR.OM;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Example
{
    /// <summary>
    /// Calls one job of HRORM as the web layer does and prints what comes back:
    /// root | tree OBJECT CLASS STRUCTURE | query OBJECT CLASS STRUCTURE |
    /// deobject OBJECT CLASS DELIMITDATE ACTION. The landscape is ZENTARA_LANDSCAPE, else "100".
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string landscape = Environment.GetEnvironmentVariable("ZENTARA_LANDSCAPE") ?? "100";
            var orm = new HRORM(landscape, Environment.UserName);
            List<ObjectTree> nodes;
            switch (args.Length > 0 ? args[0] : "")
            {
                case "root":
                    nodes = orm.GetRoot("");
                    break;
                case "tree" when args.Length == 4:
                    nodes = orm.GetObjectTree(args[1], args[2], args[3], "");
                    break;
                case "query" when args.Length == 4:
                    nodes = orm.GetObjectTreeByQuery(args[1], args[2], args[3], "");
                    break;
                case "deobject" when args.Length == 5:
                    Console.WriteLine(JsonSerializer.Serialize(orm.DeObject(args[1], args[2], "", "", args[3], args[4])));
                    return 0;
                default:
                    Console.Error.WriteLine("usage: root | tree OBJECT CLASS STRUCTURE | query OBJECT CLASS STRUCTURE | deobject OBJECT CLASS DELIMITDATE ACTION");
                    return 2;
            }
            foreach (var node in nodes)
                Console.WriteLine(JsonSerializer.Serialize(node));
            return 0;
        }
    }
}
