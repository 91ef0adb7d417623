using UnityEngine;

namespace Bellanor
{
}
