/*
 * Holds app-wide debug settings on a singleton; once Init runs, dev hacks are switched off in any
 * non-debug build, whatever the serialized value.
 */
using UnityEngine;


public class Core : MivoNor.Utils.MonoSingleton<Core> {

  [Header("App-Wide Settings")]
  [SerializeField] private DebugLevel debugLevel;
  [SerializeField] private bool isDevHacksEnabled = false;

  public DebugLevel DebugLevel => debugLevel;
  public bool IsDebugging => (debugLevel != DebugLevel.None);
  public bool IsDevHacksEnabled => isDevHacksEnabled;

  protected override void Init() {
    if (!Debug.isDebugBuild) {
      isDevHacksEnabled = false;
    }
  }
}
