[assembly: vc.cppcli.attributes.ax.CppInlineNamespaceAttribute("Autodesk.Framework")]
