// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): the list type of repeated headers.
using System.Collections.Generic;

namespace Konnetic.Common.Collections.Generic
{
    public class HeaderFieldCollection<T> : List<T>
    {
    }
}
