// Stand-ins for XNode and TMPro (TextMesh Pro): imported by the scripts, nothing in them is used, so
// only the namespaces are declared.
namespace XNode { }

namespace TMPro { }
