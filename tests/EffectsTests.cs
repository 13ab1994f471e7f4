/*
 * Tests the audio channels and music fades, effect playback and freeing, the UI effect host,
 * warmed-up effect pools, hit-box frame windows and the decorator helpers, advancing time with
 * Game.Run and Game.Frames. Skill and Deco are stubs that count calls and record Awake. Prefab
 * caches an effect asset and gives its shared template a ParticleSystem of a chosen duration,
 * which sets how long each played instance lives; Unprefab removes those components and clears the
 * cache group, so each test that uses Prefab pairs it with Unprefab in a finally block.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class EffectsTests
{
    const string Fx = "fx_person_hero1_atk1";

    /// <summary>
    /// Counts the calls the hit box makes; red picks the Weapon or Weapon1 layer, and clearing
    /// alive makes the box stop.
    /// </summary>
    class Skill : ISkill
    {
        public MonoBehaviour owner;
        public bool alive = true, red = true;
        public int rounds, multiRounds, sounds;
        public override MonoBehaviour GetOwner() { return owner; }
        public override bool IsRed() { return red; }
        public override bool IsOwnerAlive() { return alive; }
        public override void IncRound(bool accQi) { rounds++; }
        public override void IncMultiSkillRound() { multiRounds++; }
        public override void PlaySkillBoxEnableSound() { sounds++; }
    }

    /// <summary>
    /// Records whether Awake ran, so the test can see that Decorate wakes a component on an
    /// inactive object.
    /// </summary>
    class Deco : DecorateBehaviour
    {
        public bool awoken;
        protected override void Awake() { awoken = true; }
    }

    [Fact]
    public void AudioPlaysTableClipsOnTheirChannelsAndMusicCrossFades()
    {
        AudioManager am = AudioManager.instance;
        bool loaded = false;
        // Loading is asynchronous; once the callback fires, each name in the sound table's sound
        // column is cached as an AudioClip.
        am.InitAudios(() => loaded = true);
        Game.Run(() => loaded);
        foreach (string name in ResTableContainer.GetTable("sound").GetCol("sound"))
            Assert.IsType<AudioClip>(ObjectCache.instance.SharedObject(name));
        AudioSource[] s = am.GetComponents<AudioSource>(); // bg 0-1, ui 2, player 3, enemy 4
        try
        {
            am.PlayUI("sound_click");
            Assert.Equal("sound_click", s[2].oneShots.Last().clip.name);
            int ui = s[2].oneShots.Count;
            // Stderr is captured to see that an unknown state logs "no sound with name" while no
            // one-shot is added on the UI source.
            System.IO.TextWriter stderr = System.Console.Error;
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Console.SetError(log);
            try
            {
                am.PlayUI(ResTableFullNameWrapper.GetResFullNameFromStateTbl("hero1", "no_such_state", ResType.Sound));
            }
            finally
            {
                System.Console.SetError(stderr);
            }
            Assert.Contains("no sound with name", log.ToString());
            Assert.Equal(ui, s[2].oneShots.Count);
            am.PlaySound(AudioManager.playerChannel, "sound_hero1_atk1");
            Assert.Equal("sound_hero1_atk1", s[3].oneShots.Last().clip.name);
            int n = s[4].oneShots.Count;
            float t = Time.time;
            // A delayed sound adds nothing at once and plays on the enemy source only after at
            // least 0.2 s.
            am.PlaySoundDelay(AudioManager.enemyChannel, "sound_hero1_atk1", 0.2f);
            Assert.Equal(n, s[4].oneShots.Count);
            Game.Run(() => s[4].oneShots.Count > n);
            Assert.True(Time.time - t >= 0.2f);

            // The two bg sources take turns: music fades in to volume 1, a repeat of the playing
            // clip changes nothing, and a new clip starts on the other source and cross-fades to
            // the given 0.8 while the old source stops and loses its clip.
            am.PlayBg("sound_bg_main", true, 0.3f);
            AudioSource main = s.Take(2).Single(x => x.clip != null && x.clip.name == "sound_bg_main");
            AudioSource other = main == s[0] ? s[1] : s[0];
            Assert.True(main.isPlaying && main.loop && main.volume < 1f);
            Game.Run(() => main.volume == 1f);
            am.PlayBg("sound_bg_main", true, 0.3f); // already playing: no new fade
            Assert.Null(other.clip);
            t = Time.time;
            am.PlayBg("sound_bg_battle", false, 0.3f, 0.8f);
            Assert.Equal("sound_bg_battle", other.clip.name);
            Game.Frames(2);
            Assert.True(main.isPlaying && other.isPlaying && main.volume < 1f);
            Game.Run(() => main.clip == null);
            Assert.True(Time.time - t >= 0.3f);
            Assert.False(main.isPlaying);
            Assert.Equal(0.8f, other.volume);
        }
        finally
        {
            am.HaltAll();
        }
    }

    [Fact]
    public void DisabledBgOrHaltedChannelsStaySilent()
    {
        AudioManager am = AudioManager.instance;
        AudioSource[] s = am.GetComponents<AudioSource>();
        int[] before = s.Select(x => x.oneShots.Count).ToArray();
        try
        {
            // With sound off the UI, player and enemy calls are all ignored, and even with sound
            // on the bg channel takes no one-shots.
            am.SoundEnabled = false;
            am.PlayUI("sound_click");
            am.PlaySound(AudioManager.playerChannel, "sound_click");
            am.PlaySoundDelay(AudioManager.enemyChannel, "sound_click", 0f);
            am.SoundEnabled = true;
            am.PlaySound(AudioManager.bgChannel, "sound_click");
            am.PlaySoundDelay(AudioManager.bgChannel, "sound_click", 0f);
            Game.Frames(2);
            Assert.Equal(before, s.Select(x => x.oneShots.Count).ToArray());

            am.PlayBg("sound_bg_main", true, 0f);
            Game.Run(() => s.Take(2).Any(x => x.isPlaying));
            // Turning music off stops and clears both bg sources, and a later PlayBg stays silent.
            am.MusicEnabled = false;
            am.PlayBg("sound_bg_battle", true, 0f);
            Game.Frames(2);
            Assert.DoesNotContain(s.Take(2), x => x.isPlaying || x.clip != null);
            am.MusicEnabled = true;

            am.PlaySoundDelay(AudioManager.enemyChannel, "sound_click", 0.2f);
            am.PlayBg("sound_bg_battle", true, 1f);
            Game.Frames(2);
            // HaltAll also drops a pending delayed sound and an unfinished music fade.
            am.HaltAll();
            float t = Time.time;
            Game.Run(() => Time.time - t > 0.3f);
            Assert.Equal(before[4], s[4].oneShots.Count);
            Assert.DoesNotContain(s.Take(2), x => x.isPlaying || x.clip != null);
        }
        finally
        {
            am.SoundEnabled = true;
            am.MusicEnabled = true;
            am.HaltAll();
        }
    }

    static GameObject Prefab(string group, float duration, params string[] names)
    {
        // Caches the assets in the named group; the shared object is the template that instances
        // are copied from, so the added component affects every later instance.
        ObjectCache.instance.CacheAssets(false, group, null, null, names);
        GameObject prefab = (GameObject)ObjectCache.instance.SharedObject(names[0]);
        prefab.AddComponent<ParticleSystem>().duration = duration;
        return prefab;
    }

    static void Unprefab(string group, GameObject prefab)
    {
        // The renderer is removed separately because Unity adds it along with a ParticleSystem.
        Object.DestroyImmediate(prefab.GetComponent<ParticleSystem>());
        Object.DestroyImmediate(prefab.GetComponent<ParticleSystemRenderer>());
        ObjectCache.instance.ClearGroup(group, false);
    }

    [Fact]
    public void EffectsPlayWhereAskedUntilParticlesEndOrCallerHaltsThenFreed()
    {
        FXManager fm = FXManager.instance;
        GameObject prefab = Prefab("fxtest", 0.2f, Fx);
        GameObject parent = new GameObject("parent");
        try
        {
            bool done = false;
            // PlayWorld places the effect at the world point; done fires once the 0.2 s particle
            // duration ends, and the object is gone one frame later.
            GameObject fx = fm.PlayWorld(Fx, new Vector3(1, 2, 3), null, () => done = true);
            Assert.True(fx.activeSelf);
            Assert.Equal(new Vector3(1, 2, 3), fx.transform.position);
            float t = Time.time;
            Game.Run(() => done);
            Assert.True(Time.time - t >= 0.2f);
            Game.Frames(1);
            Assert.True(fx == null);

            // With looping on, only the halt test ends the effect; PlayLocal parents it at the
            // parent's position.
            prefab.GetComponent<ParticleSystem>().loop = true;
            parent.transform.position = new Vector3(5, 0, 0);
            bool halt = false;
            done = false;
            fx = fm.PlayLocal(Fx, parent.transform, () => halt, () => done = true);
            Assert.Same(parent.transform, fx.transform.parent);
            Assert.Equal(new Vector3(5, 0, 0), fx.transform.position);
            // The same effect already playing under the same parent is returned as is, so the
            // parent keeps one child.
            Assert.Same(fx, fm.PlayLocalNoPreempt(Fx, parent.transform, null, null));
            Game.Frames(5);
            Assert.False(done);
            Assert.Equal(1, parent.transform.childCount);
            halt = true;
            Game.Run(() => done);
            Game.Frames(1);
            Assert.True(fx == null);

            done = false;
            GameObject a = fm.PlayLocalNoPreempt(Fx, parent.transform, null, () => done = true);
            GameObject b = fm.PlayWorld(Fx, Vector3.zero, null, () => done = true);
            Game.Frames(2);
            Assert.True(a.activeInHierarchy && b.activeInHierarchy);
            // HaltAll frees every playing effect without calling their done callbacks.
            fm.HaltAll();
            Game.Frames(1);
            Assert.True(a == null && b == null);
            Assert.False(done);
        }
        finally
        {
            fm.HaltAll();
            Object.Destroy(parent);
            Unprefab("fxtest", prefab);
        }
    }

    [Fact]
    public void UI3DFXPlaysUnderItselfInPanelQueueUntilEndOrStop()
    {
        GameObject prefab = Prefab("ui3dtest", 0.2f, Fx);
        GameObject panel = new GameObject("panel");
        // The panel's starting queue 3100 plus the host's depth 7 gives the render queue of 3107
        // checked below; the effect also takes the host's layer 5.
        panel.AddComponent<UIPanel>().startingRenderQueue = 3100;
        GameObject host = new GameObject("ui3d");
        host.SetActive(false);
        host.transform.parent = panel.transform;
        host.layer = 5;
        UI3DFX ui = host.AddComponent<UI3DFX>();
        ui.fxName = Fx;
        ui.depth = 7;
        host.SetActive(true);
        try
        {
            int done = 0;
            ui.Play(() => done++);
            Game.Frames(1); // DoPlay waits for the cache when the object goes inactive
            host.SetActive(false);
            host.SetActive(true);
            Game.Run(() => host.transform.childCount == 1);
            GameObject fx = host.transform.GetChild(0).gameObject;
            Assert.Equal(5, fx.layer);
            Assert.Equal(3107, fx.GetComponent<ParticleSystemRenderer>().material.renderQueue);
            Assert.True(ui.IsPlaying);
            // After the 0.2 s duration done is called once, IsPlaying turns false and the child is
            // freed a frame later.
            Game.Run(() => done == 1);
            Assert.False(ui.IsPlaying);
            Game.Frames(1);
            Assert.Equal(0, host.transform.childCount);

            // A looping effect never ends by itself; Stop is what triggers the second callback.
            prefab.GetComponent<ParticleSystem>().loop = true;
            ui.Play(() => done++);
            Game.Run(() => host.transform.childCount == 1);
            Game.Frames(3);
            Assert.Equal(1, done);
            ui.Stop();
            Game.Run(() => done == 2);
            Game.Frames(1);
            Assert.Equal(0, host.transform.childCount);

            // The first instance switches its effect after a second one woke, then the second goes away.
            string file = System.IO.Path.Combine(PathManager.instance.DownloadPath, "Bundles/fx_switched.prefab");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, "");
            UI3DFX later = new GameObject("later").AddComponent<UI3DFX>();
            later.Play(Fx);
            ui.Play("fx_switched", () => done++);
            Object.DestroyImmediate(later.gameObject);
            System.IO.File.Delete(file);
            Game.Run(() => host.transform.childCount == 1);
            Assert.Equal("fx_switched", host.transform.GetChild(0).name);
            Assert.True(ui.IsPlaying);
        }
        finally
        {
            Object.Destroy(panel);
            Game.Frames(1);
            Unprefab("ui3dtest", prefab);
        }
    }

    [Fact]
    public void SpecialFXWarmupPoolsInstancesThatEffectsReuseAndGiveBack()
    {
        ObjectCache cache = ObjectCache.instance;
        // Caches every SpecialFX name in one group so Warmup can build instances from them.
        cache.CacheAssets(false, "spectest", null, null, SpecialFX.sf_name);
        GameObject parent = new GameObject("parent");
        try
        {
            // Warmup(2) leaves two inactive instances for fx_spec_1 and fx_spec_12 but one for
            // fx_spec_0.
            SpecialFX.Warmup(2);
            System.Func<string, GameObject[]> pooled = name => cache.transform.Cast<Transform>()
                .Where(c => c.name == name && !c.gameObject.activeSelf).Select(c => c.gameObject).ToArray();
            Assert.Single(pooled("fx_spec_0"));
            Assert.Equal(2, pooled("fx_spec_1").Length);
            Assert.Equal(2, pooled("fx_spec_12").Length);
            GameObject[] pool = pooled("fx_spec_1");
            bool halt = false;
            // The played effect is one of the pooled instances, not a new copy.
            GameObject fx = FXManager.instance.PlayLocal("fx_spec_1", parent.transform, () => halt, null);
            Assert.Contains(fx, pool);
            Assert.True(fx.activeInHierarchy);
            Assert.Same(fx, FXManager.instance.PlayLocalNoPreempt("fx_spec_1", parent.transform, null, null));
            Assert.Single(pooled("fx_spec_1")); // the unstarted copy went back
            halt = true;
            // After the halt the instance is not destroyed: it is deactivated and moved back under
            // the cache.
            Game.Frames(2);
            Assert.True(fx != null && !fx.activeSelf);
            Assert.Same(cache.transform, fx.transform.parent);
            // reused elsewhere once ended: HaltAll leaves it alone
            Assert.Same(fx, cache.CreateObject("fx_spec_1", true));
            FXManager.instance.HaltAll();
            Assert.True(fx.activeSelf);
            LocalUtils.Utils.Free(fx);
        }
        finally
        {
            Object.Destroy(parent);
            cache.ClearGroup("spectest", false);
        }
    }

    [Fact]
    public void HitBoxShownOnItsFrameWindowsCountsRoundsAndHaltsWhenOwnerDies()
    {
        Skill skill = new Skill { owner = new GameObject("owner").AddComponent<MonoBehaviour>() };
        GameObject go = new GameObject("hitbox");
        go.SetActive(false);
        go.AddComponent<BoxCollider>();
        SkillColliderNew box = go.AddComponent<SkillColliderNew>();
        // At 30 frames per second these windows are about 0.1 to 0.5 s and 1.0 to 1.5 s; each
        // opening adds one round, one multi round and one sound.
        box.startFrame = new[] { 3, 30 };
        box.endFrame = new[] { 15, 45 };
        go.SetActive(true);
        box.Halt();
        box.skill = skill;
        try
        {
            // The box's collider becomes a trigger with a kinematic rigidbody.
            Assert.True(go.GetComponent<Collider>().isTrigger && go.GetComponent<Rigidbody>().isKinematic);
            float t = Time.time;
            box.StartTest();
            Game.Run(() => go.activeSelf);
            Assert.InRange(Time.time - t, 0.1f, 0.5f);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { skill.rounds, skill.multiRounds, skill.sounds });
            Assert.Equal(SkillColliderNew.Weapon, go.layer);
            Game.Run(() => !go.activeSelf);
            Assert.InRange(Time.time - t, 0.5f, 1.0f);
            Game.Run(() => go.activeSelf);
            Assert.InRange(Time.time - t, 1.0f, 1.5f);
            Game.Run(() => !go.activeSelf);
            Game.Run(() => Time.time - t > 1.7f);
            Assert.Equal(new[] { 2, 2, 2 }, new[] { skill.rounds, skill.multiRounds, skill.sounds });

            t = Time.time;
            box.StartTest();
            // A restart after the first window has passed shows the box again on the new run's
            // first window.
            Game.Run(() => Time.time - t > 0.6f); // past the first window: a restart shows on its own first window
            t = Time.time;
            box.StartTest();
            Game.Run(() => go.activeSelf);
            Assert.InRange(Time.time - t, 0.1f, 0.5f);
            box.Halt();

            skill.red = false;
            t = Time.time;
            box.StartTest();
            Game.Run(() => go.activeSelf);
            Assert.Equal(SkillColliderNew.Weapon1, go.layer);
            // With the owner dead the second window never opens; rounds end at 5, being 2 from the
            // full run plus one first window for each of the three restarts.
            skill.alive = false;
            Game.Run(() => Time.time - t > 1.2f);
            Assert.False(go.activeSelf);
            Assert.Equal(5, skill.rounds);
        }
        finally
        {
            Object.Destroy(go);
            Object.Destroy(skill.owner.gameObject);
        }
    }

    [Fact]
    public void FrameTestReportsEachWindowChangeOnceAndSkipsMissedWindows()
    {
        // Frames divided by 30 give the windows in seconds; each Test call reports at most one
        // change.
        FrameTest ft = new FrameTest(new[] { 3, 9 }, new[] { 6, 12 }, 30); // [0.1, 0.2) and [0.3, 0.4) s
        Assert.Equal(FrameTest.Type.None, ft.Test(0.05f));
        Assert.Equal(FrameTest.Type.FirstEnable, ft.Test(0.12f));
        Assert.Equal(FrameTest.Type.None, ft.Test(0.15f));
        Assert.Equal(FrameTest.Type.FirstDisable, ft.Test(0.21f));
        Assert.Equal(FrameTest.Type.None, ft.Test(0.25f));
        // At 0.45 s both windows have passed, so the second one is skipped and Ended comes
        // directly.
        Assert.Equal(FrameTest.Type.Ended, ft.Test(0.45f));
        ft.Clear();
        // After Clear, a first call inside the second window reports FirstEnable, and the two
        // calls at 0.5 s report FirstDisable and then Ended.
        Assert.Equal(FrameTest.Type.FirstEnable, ft.Test(0.35f));
        Assert.Equal(FrameTest.Type.FirstDisable, ft.Test(0.5f));
        Assert.Equal(FrameTest.Type.Ended, ft.Test(0.5f));
    }

    [Fact]
    public void DecoratorsCallBackThenFreeOnDisableAndDecorateActivatesHierarchy()
    {
        GameObject go = new GameObject("decorated");
        bool aliveInCallback = false;
        // The callback runs on disable while the object still exists, and the object is destroyed
        // one frame later.
        DestroyOnDisable.Decorate(go, () => aliveInCallback = go != null);
        go.SetActive(false);
        Assert.True(aliveInCallback);
        Game.Frames(1);
        Assert.True(go == null);

        GameObject parent = new GameObject("p");
        GameObject child = new GameObject("c");
        child.transform.parent = parent.transform;
        child.SetActive(false);
        parent.SetActive(false);
        // Decorate activates both the child and its inactive parent, so the added component's
        // Awake runs.
        Deco deco = DecorateBehaviour.Decorate<Deco>(child);
        Assert.True(child.activeInHierarchy);
        Assert.Same(child, deco.gameObject);
        Assert.True(deco.awoken);
        Object.Destroy(parent);
    }
}
