/*
 * UI3DManager is a singleton whose Awake only calls the base Awake.
 */
using UnityEngine;

public class UI3DManager : SingletonBehaviour<UI3DManager> {

    protected override void Awake() {
        base.Awake();
    }
}
