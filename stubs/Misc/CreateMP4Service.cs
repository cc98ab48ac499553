// Stands in for TabTale's super-casual MP4 service component (nothing here calls into it).
using UnityEngine;

namespace TabtaleSuperCasual
{
    public class CreateMP4Service : MonoBehaviour
    {
    }
}
