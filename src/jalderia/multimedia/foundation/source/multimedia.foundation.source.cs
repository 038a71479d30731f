using jalderia.core;
using Interop.Core;

namespace jalderia.multimedia.foundation.source
{
}
