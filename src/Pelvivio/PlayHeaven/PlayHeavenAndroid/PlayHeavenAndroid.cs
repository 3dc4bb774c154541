using UnityEngine;


namespace Pelvivio.PlayHeaven.PlayHeavenAndroid
{
}
