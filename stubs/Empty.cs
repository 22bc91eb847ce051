// Stand-in for namespaces that the app's files import and use nothing from: declared empty.
namespace System.Windows.Ink { }
namespace System.Windows.Documents { }
namespace System.Data.Linq { }
namespace System.Data.Linq.Mapping { }
namespace JeffWilcox.Controls { }
