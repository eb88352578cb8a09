// Does Dynamo's part and no more: a project document is the current document, and the graph
// calls two LineStyle nodes, whose outputs are printed.
using System;
using System.Collections;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using RevitServices.Persistence;

var document = new Application().NewProjectDocument("Default.rte");
DocumentManager.Instance.CurrentDBDocument = document;

var created = Revit.LineStyle.Create("Dashed Red", 5, null, DSCore.Color.ByARGB(255, 200, 30, 30));
Console.WriteLine("LineStyle.Create");
Console.WriteLine("  report: " + created["report"]);
Console.WriteLine("  GraphicStyle: " + created["GraphicStyle"]);

var all = Revit.LineStyle.AllAttributes(true);
var names = ((IEnumerable)all["name"]).Cast<object>().ToList();
var weights = ((IEnumerable)all["weight"]).Cast<object>().ToList();
var colors = ((IEnumerable)all["color"]).Cast<object>().ToList();
var styles = ((IEnumerable)all["GraphicStyle"]).Cast<object>().ToList();
Console.WriteLine("LineStyle.AllAttributes");
for (var i = 0; i < names.Count; i++)
    Console.WriteLine($"  {names[i]} | weight {weights[i]} | {colors[i]} | {styles[i]}");
