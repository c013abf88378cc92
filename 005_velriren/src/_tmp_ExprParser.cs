using System.Collections.Generic;
namespace VelriRen.Data { public class ExprParser { public IList<IDataPath> ParsedPaths => null; public ExprNode Parse(string e, IModelHandle c = null, IDataPath x = null) => null; } }
