/*
 * Singleton component that exposes the deck-sharing backend assigned in the inspector, such as
 * FirebaseFunctionSet or StubFunctionSet.
 */
using MivoNor.Utils;
using UnityEngine;

namespace BralaLor.Serverless {
    public class SharingManager : MonoSingleton<SharingManager>
    {
        [SerializeField] private IFunctionSet functionSet;
        public IFunctionSet FunctionSet => functionSet;
    }
}
