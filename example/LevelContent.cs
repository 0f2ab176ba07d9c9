// The content of level kinds 2, 3 and 4 (kind = (level - 1) % 5 + 1), on the skeleton Levels.cs builds:
// 2: walking bosses on a boss beam (one drops snot, a maggot boss, an ant boss whose ant builders repair bricks)
//    and spiders; 3: flying bosses dropping reverse, bomb, flipper, sting, lightning and chease, with worms to
//    kill; 4: the mechanisms (fan and its button, trigger blocks and fields, freezer and ice bricks, rope,
//    rotary, fixed and free balks ...). Only what a Unity scene and its prefabs would hold.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static class LevelContent
    {
        const int IgnoreRaycast = 2;

        /// <summary>
        /// Dispatches on the level kind computed in Levels.cs; any other kind, such as 1 or 5,
        /// matches no case and gets nothing added here, so its level keeps only the skeleton.
        /// </summary>
        public static void Build(Level l)
        {
            switch (l.kind)
            {
                case 2:
                    Walkers(l);
                    break;
                case 3:
                    Flyers(l);
                    break;
                case 4:
                    Mechanisms(l);
                    break;
            }
        }

        // ---- kind 2: walking bosses, ant builders, spiders ----

        static void Walkers(Level l)
        {
            // Spawn delay 3, spawn time 12 and time delta 3 go onto the GameControl; Flyers uses
            // 3, 10 and 2 instead.
            BossTiming(l.game, 3f, 12f, 3f);
            // Two rows of seven bricks from x = -2.4, at y = 1.5 and y = 1.1, alternating rock and
            // wood.
            BrickRows(l, -2.4f, 7, 1.5f, 1.1f);
            BossBeam(l);
            // All bosses on this level share the GameControl's floating-text prefab to show the
            // damage they take.
            GameObject damage = l.game.floatTextPref;
            // Three walkers always appear, with 120, 90 and 150 health; the flags set on the
            // returned BossScript mark which of them is the maggot boss and which the ant boss.
            Walker(l, "SnotWorm", Snot(), damage, 120f);
            Walker(l, "MaggotWorm", Maggot(), damage, 90f).isMaggot = true;
            Walker(l, "AntQueen", AntBuilder(), damage, 150f).isAnt = true;
            // Integer division adds snot worms as levels rise: (number - 1) / 20 is 0 for levels
            // 1..20, 1 for 21..40 and 2 for 41..60. Level 42 gets SnotWorm2 and SnotWorm3, and
            // numbering from 2 keeps their names apart from the first SnotWorm.
            for (int i = 0; i < (l.number - 1) / 20; i++)
                Walker(l, "SnotWorm" + (i + 2), Snot(), damage, 120f);

            // The spider spawner in the skeleton is switched on only for this kind. It keeps at
            // most three spiders, waits 2 to 5 seconds between spawns, and uses x from -2.2 to 2.2
            // and y from -2.5 to 0.
            SpiderSpawner s = l.spiders.GetComponent<SpiderSpawner>();
            s.enabled = true;
            s.maxPopulation = 3;
            s.minSpawnTime = 2f;
            s.maxSpawnTime = 5f;
            s.minX = -2.2f;
            s.maxX = 2.2f;
            s.minY = -2.5f;
            s.maxY = 0f;
        }

        /// <summary>A walking boss (tag "Boss") under the BossSpawn: it stands on the boss beam; a ball hitting the beam
        /// under it hurts it. Its Atack clip sends AtackSound and SpawnAtack, which drops attack.</summary>
        static BossScript Walker(Level l, string name, GameObject attack, GameObject damage, float health)
        {
            // The boss starts inactive under the bosses holder, with its sprite looked up by its
            // own name.
            GameObject go = Inactive(Sprite(name, l.bosses, Vector3.zero));
            go.tag = "Boss";
            // Gravity scale 1 and no drag keep the worm pressed onto the beam.
            Body(go, 1f, 1f, 0f);
            Box(go, 0.9f, 0.5f, false);
            Particles(go, 1f);
            // Each boss name has its own hit, die and attack clips, so a new walker name needs
            // clips under "<name> hit", "<name> die" and "<name> atack".
            Sounds(go, Sound(name + " hit", 0.3f));
            // The Walk clip carries the worm along its beam (root motion), at its SpeedPercent.
            go.AddComponent<Animator>()
                .AddState(Clip("Atack", 0.8f).Event("AtackSound").Event("SpawnAtack"), "Atack")
                .AddState(Clip("Damage", 0.2f), "Damage")
                .AddState(Clip("Walk", 1f), "Walk", loop: true, motion: new Vector3(0.5f, 0f, 0f), speedParameter: "SpeedPercent");
            // Walk, idle and attack windows in seconds: walk 5 to 10, idle 1 to 3, and an attack
            // every 6 to 10.
            BossScript b = go.AddComponent<BossScript>();
            b.speedPercent = 1f;
            b.minWalkTime = 5f;
            b.maxWalkTime = 10f;
            b.minIdleTime = 1f;
            b.maxIdleTime = 3f;
            b.minAtackTime = 6f;
            b.maxAtackTime = 10f;
            b.startHealth = health;
            b.minimalDamage = 5f;
            b.floatingDamage = damage;
            b.jumpVeloPerDamage = 0.05f;
            b.jumpMin = 1f;
            b.jumpMax = 2.5f;
            b.groundedDistance = 0.51f;
            b.squashSize = 0.5f;
            b.unsquashSpeed = 2f;
            b.prefAtackObj = attack;
            // Offset from the boss at which its attack prefab is dropped: a little ahead of it and
            // just below.
            b.atackPosShift = new Vector3(0.4f, -0.1f, 0f);
            b.dieingSounds = new[] { Sound(name + " die", 0.8f) };
            b.atackSounds = new[] { Sound(name + " atack", 0.4f) };
            return b;
        }

        /// <summary>The beam the worms walk on (tag "BossBalk": a ball hitting it hurts the worms above), with the
        /// triggers at its ends that turn them, and the BossSpawn's walking spawn places on it.</summary>
        static void BossBeam(Level l)
        {
            // A root object of its own holds the beam and its two end triggers.
            Transform scenery = Go("BossBeams", null).transform;
            // The beam lies at y = 3.6 and is 5.4 wide, so it spans x from -2.7 to 2.7.
            GameObject beam = Sprite("BossBalk", scenery, new Vector3(0f, 3.6f, 0f));
            beam.tag = "BossBalk";
            Box(beam, 5.4f, 0.2f, false);
            Sounds(beam, Sound("beam hit", 0.2f));
            // The turn triggers sit at x = ±2.6, just inside the beam's ends at ±2.7. Each is 0.8
            // tall around y = 4, so it covers y 3.6 to 4.4, where a worm stands on the beam.
            Box(Go("BossLeftTrigger", scenery, new Vector3(-2.6f, 4f, 0f)), 0.2f, 0.8f, true);
            Box(Go("BossRightTrigger", scenery, new Vector3(2.6f, 4f, 0f)), 0.2f, 0.8f, true);
            BossSpawn spawn = l.bosses.GetComponent<BossSpawn>();
            // The walking spawn places lie at y = 4 with |x| ≤ 2, inside the turn triggers. The
            // fly spawn places lie below the beam at y = 2.6. Kinds 2 and 3 both set them through
            // this method.
            spawn.spawnPlaces = new[] { new Vector2(-2f, 4f), new Vector2(-0.7f, 4f), new Vector2(0.7f, 4f), new Vector2(2f, 4f) };
            spawn.FlySpawnPlaces = new[] { new Vector2(-2.2f, 2.6f), new Vector2(2.2f, 2.6f) };
        }

        static GameObject Snot() => Host.MakePrefab(null, () =>
        {
            // A light fall: gravity scale 0.3 with drag 1.
            GameObject go = Falling("Snot", 0.3f, 1f);
            go.AddComponent<Animator>()
                .AddState(Clip("Falling", 0.5f), "Falling", loop: true)
                .AddState(Clip("Cathed", 0.3f).Event("Burst"), "Cathed");
            Particles(Go("Splash", go.transform), 0.8f);
            Snot s = go.AddComponent<Snot>();
            s.fallSpeed = 2f;
            s.time = 5f;
            s.fallingSound = Sound("snot falling", 1f);
            s.snottedSound = Sound("snotted", 0.6f);
            return go;
        });

        /// <summary>
        /// Unlike the other drops, the maggot root has no sprite: its look is the MaggotBody child
        /// handed to the script as rendererObject, and its Squash child carries the particles.
        /// </summary>
        static GameObject Maggot() => Host.MakePrefab(null, () =>
        {
            GameObject go = Go("Maggot", null, typeof(AudioSource));
            Quiet(go);
            // Gravity scale 0.3, mass 0.5 and drag 1, with a trigger circle, so it falls through
            // other bodies and is noticed only through trigger contacts.
            Body(go, 0.3f, 0.5f, 1f);
            Circle(go, 0.2f, true);
            GameObject look = Sprite("MaggotBody", go.transform, Vector3.zero);
            Maggot m = go.AddComponent<Maggot>();
            m.time = 5f;
            m.rendererObject = look;
            m.particles = Particles(Go("Squash", go.transform), 0.8f);
            m.fallingSound = Sound("maggot falling", 1f);
            m.cathedSound = Sound("maggot cathed", 0.6f);
            return go;
        });

        /// <summary>The ant boss's attack: an ant builder (children 0..4 the back, front, far, wall and back-wall sensors,
        /// just outside its collider); its Build clip loops while it repairs, sending Repair.</summary>
        static GameObject AntBuilder() => Host.MakePrefab(null, () =>
        {
            // The collider is 0.3 by 0.2, so it reaches ±0.15 across and ±0.1 up and down from the
            // center; the sensor offsets below are measured against that box.
            GameObject go = Sprite("AntBuilder", null, Vector3.zero, typeof(AudioSource));
            Quiet(go);
            Body(go, 1f, 0.2f, 1f);
            Box(go, 0.3f, 0.2f, false);
            Particles(go, 0.6f);
            go.AddComponent<Animator>()
                .AddState(Clip("Falling", 0.4f), "Falling", loop: true)
                .AddState(Clip("Build", 0.5f).Event("Repair"), "Build", loop: true)
                .AddState(Clip("Walk", 0.5f), null, motion: new Vector3(0.3f, 0f, 0f));
            // The five sensors must be created in this order, since they are found as children
            // 0..4. The Animator, particles and colliders add components, not children. BwdSens
            // and FwdSens at y = -0.12 lie just under the bottom edge at -0.1; FarSens looks 0.4
            // ahead; WallSens and BackSens at ±0.2 lie just past the sides at ±0.15.
            Go("BwdSens", go.transform, new Vector3(-0.12f, -0.12f, 0f));
            Go("FwdSens", go.transform, new Vector3(0.12f, -0.12f, 0f));
            Go("FarSens", go.transform, new Vector3(0.4f, -0.12f, 0f));
            Go("WallSens", go.transform, new Vector3(0.2f, 0f, 0f));
            Go("BackSens", go.transform, new Vector3(-0.2f, 0f, 0f));
            AntBuilder a = go.AddComponent<AntBuilder>();
            // The script damps the ant with drag 5 once grounded. It repairs for 3 seconds at
            // power 0.1.
            a.groundedDrag = 5f;
            a.rapairingTime = 3f;
            a.repairingPower = 0.1f;
            a.dyingSound = Sound("ant squashed", 0.5f);
            a.woodSound = Sound("ant wood", 0.3f);
            a.rockSound = Sound("ant rock", 0.3f);
            a.ironSound = Sound("ant iron", 0.3f);
            return go;
        });

        // ---- kind 3: flying bosses and their debuffs ----

        static void Flyers(Level l)
        {
            // Flyer levels use spawn delay 3, spawn time 10 and delta 2, a shorter spawn time than
            // the walkers' 12.
            BossTiming(l.game, 3f, 10f, 2f);
            BrickRows(l, -2.4f, 7, 1.5f, 1.1f);
            BossBeam(l);
            GameObject damage = l.game.floatTextPref;
            // One flyer is made per drop prefab, named "Fly" plus the prefab's name, so the six
            // drops give six flyers.
            GameObject[] drops = { Reverse(), Bomb(), Flipper(), Sting(), Lightning(), Chease() };
            // Two worms, or three from level 40 on; with kind 3 that means levels 43, 48, 53 and
            // 58.
            int worms = 2 + (l.number >= 40 ? 1 : 0);
            for (int i = 0; i < drops.Length; i++)
            {
                Flyer(l, "Fly" + drops[i].name, drops[i], damage);
                // After the third and the sixth flyer (i = 2 and 5) a snot worm is added, Worm1
                // and then Worm2, each with 100 health.
                if (i % 3 == 2)
                    Walker(l, "Worm" + (i / 3 + 1), Snot(), damage, 100f);
            }
            // Only runs when worms is 3: i = 2 then adds Worm3, so the names continue from the
            // loop above.
            for (int i = 2; i < worms; i++)
                Walker(l, "Worm" + (i + 1), Snot(), damage, 100f);
        }

        /// <summary>A flying boss (tag "FlyBoss": a ball hitting it hurts it): child 0 its look (rendererObject), 1 its idle
        /// buzz. Its Atack clip sends AtackSound and SpawnAtack, which drops attack.</summary>
        static BossFlying Flyer(Level l, string name, GameObject attack, GameObject damage)
        {
            // Unlike a walker, the root has no sprite; the look is a child sprite, so the root can
            // hold the body and collider on its own.
            GameObject go = Inactive(Go(name, l.bosses));
            go.tag = "FlyBoss";
            // Gravity scale 0 and no drag let the BossFlying script steer it freely; its 0.35
            // circle is solid, so balls bounce off it.
            Body(go, 0f, 0.5f, 0f);
            Circle(go, 0.35f, false);
            Particles(go, 1f);
            Sounds(go, Sound(name + " hit", 0.3f));
            go.AddComponent<Animator>()
                .AddState(Clip("Atack", 0.6f).Event("AtackSound").Event("SpawnAtack"), "Atack");
            // The look must be created before Buzz, so that it is child 0 and the buzz child 1;
            // the particles and the Animator add no children.
            GameObject look = Sprite(name + "Body", go.transform, Vector3.zero);
            AudioSource idle = Go("Buzz", go.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            // The buzz is looped but does not start by itself; the script holds it as idleAudio.
            idle.playOnAwake = false;
            idle.loop = true;
            idle.clip = Sound(name + " buzz", 1f);
            BossFlying b = go.AddComponent<BossFlying>();
            b.rendererObject = look;
            b.lowBorder = 0.3f;
            b.floatingDamage = damage;
            b.initVelocity = new Vector2(1.2f, 0.9f);
            b.dirCorrectionSpeed = 2f;
            b.minAtackTime = 4f;
            b.maxAtackTime = 8f;
            b.flyAwayTime = 8f;
            b.atacksBeforFlyAway = 3;
            // Every flyer has 60 health, whatever drop it carries; walkers get their health passed
            // in.
            b.startHealth = 60f;
            b.minimalDamage = 5f;
            b.prefAtackObj = attack;
            // Drops appear 0.4 below the flyer's center, just under its 0.35 radius.
            b.atackPosShift = new Vector3(0f, -0.4f, 0f);
            b.dieingSounds = new[] { Sound(name + " die", 0.8f) };
            b.atackSounds = new[] { Sound(name + " atack", 0.4f) };
            b.idleAudio = idle;
            b.notAwaySize = new Vector2(3.2f, 5.5f);
            return b;
        }

        static GameObject Reverse() => Host.MakePrefab(null, () =>
        {
            GameObject go = Falling("Reverse", 0.25f, 0.5f);
            go.AddComponent<Animator>()
                .AddState(Clip("Falling", 0.5f), "Falling", loop: true)
                .AddState(Clip("Cathed", 0.3f).Event("Burst"), "Cathed");
            Particles(Go("Burst", go.transform), 0.8f);
            Reverse r = go.AddComponent<Reverse>();
            r.fallSpeed = 2f;
            r.time = 6f;
            r.fallingSound = Sound("reverse falling", 1f);
            r.reverseSound = Sound("reversed", 0.6f);
            return go;
        });

        static GameObject Bomb() => Host.MakePrefab(null, () =>
        {
            GameObject go = Falling("Bomb", 0.25f, 0.5f);
            // The looping Spark plays while the fuse burns; the Blow child is the explosion, and a
            // fuse time of 0.6 is far shorter than the other drops' 5 or 6 seconds.
            Particles(Go("Spark", go.transform), 1f).loop = true;
            Particles(Go("Blow", go.transform), 1f);
            Bomb b = go.AddComponent<Bomb>();
            b.fallSpeed = 2f;
            b.time = 0.6f;
            b.fallingSound = Sound("bomb fuse", 1f);
            b.blowingSound = Sound("bomb blow", 0.8f);
            return go;
        });

        static GameObject Flipper() => Host.MakePrefab(null, () =>
        {
            GameObject go = Falling("Flipper", 0.25f, 0.5f);
            // The flipper has no Animator and no time, unlike the snot and the reverse drop.
            Flipper f = go.AddComponent<Flipper>();
            f.fallSpeed = 2f;
            f.fallingSound = Sound("flipper falling", 1f);
            f.flippingSound = Sound("flipped", 0.8f);
            return go;
        });

        static GameObject Sting() => Host.MakePrefab(null, () =>
        {
            GameObject go = Gliding("Sting");
            Sting s = go.AddComponent<Sting>();
            s.fallSpeed = 2f;
            s.time = 6f;
            s.particles = Particles(Go("Stung", go.transform), 0.8f);
            s.fallingSound = Sound("sting falling", 0.8f);
            s.cathedSound = Sound("stung", 0.5f);
            return go;
        });

        static GameObject Lightning() => Host.MakePrefab(null, () =>
        {
            GameObject go = Gliding("Lightning");
            Lightning z = go.AddComponent<Lightning>();
            // The lightning moves at 2.5, faster than the other drops' 2.
            z.fallSpeed = 2.5f;
            z.time = 6f;
            z.particles = Particles(Go("Flash", go.transform), 0.8f);
            z.fallingSound = Sound("lightning falling", 0.8f);
            z.cathedSound = Sound("thunder", 0.6f);
            return go;
        });

        static GameObject Chease() => Host.MakePrefab(null, () =>
        {
            GameObject go = Gliding("Chease");
            Chease c = go.AddComponent<Chease>();
            c.fallSpeed = 2f;
            c.particles = Particles(Go("Crumbs", go.transform), 0.8f);
            c.fallingSound = Sound("chease falling", 0.8f);
            c.cathedSound = Sound("cheased", 0.5f);
            return go;
        });

        /// <summary>A debuff that falls by gravity (its script stops its Rigidbody2D when the platform catches it).</summary>
        static GameObject Falling(string name, float gravity, float drag)
        {
            // Gravity scale, drag and mass 0.2 go on the body. The 0.2 circle is a trigger, so the
            // drop passes through bricks and balls and meets things only through trigger events.
            GameObject go = Sprite(name, null, Vector3.zero, typeof(AudioSource));
            Quiet(go);
            Body(go, gravity, 0.2f, drag);
            Circle(go, 0.2f, true);
            return go;
        }

        /// <summary>A debuff that moves itself down (fallSpeed); a kinematic body lets its trigger meet the platform.</summary>
        static GameObject Gliding(string name)
        {
            GameObject go = Sprite(name, null, Vector3.zero, typeof(AudioSource));
            Quiet(go);
            Body(go, 0f, 0.2f, 0f).isKinematic = true;
            Circle(go, 0.2f, true);
            return go;
        }

        // ---- kind 4: mechanisms ----

        static void Mechanisms(Level l)
        {
            // One field below level 29 and two from it on; level 29 is itself a kind 4 level. The
            // win needs as many triggered fields as there are fields.
            int fields = l.number >= 29 ? 2 : 1;
            l.game.triggersNumToWin = fields;
            l.game.brickMoveTime = 20f;
            l.game.brickMoveCount = 3;
            // Two rows of six bricks from x = -1.6, at y = 3.6 and y = 3.2, higher than the other
            // kinds' rows; the free balk rests on the top row.
            BrickRows(l, -1.6f, 6, 3.6f, 3.2f);

            // a freezer (touch its sensor) that freezes the ice bricks: each is a holder (IceBrick, Animator) whose
            // brick shows while frozen
            GameObject freezer = Sprite("Freezer", l.other, Vector3.zero, typeof(AudioSource));
            At(freezer, 2.55f, 4.5f);
            // The freezer's own AudioSource gets the freeze clip; Quiet returns it so the clip can
            // be set here.
            Quiet(freezer).clip = Sound("freeze", 1f);
            freezer.AddComponent<Animator>()
                .AddState(Clip("Freeze", 0.5f), "Freeze")
                .AddState(Clip("Unfreeze", 0.5f), "Unfreeze");
            Freezer fr = freezer.AddComponent<Freezer>();
            fr.frozenTime = 8f;
            GameObject sensor = Go("FreezerSensor", freezer.transform, typeof(RaySensor));
            // The sensor is a 0.5 square trigger on the Ignore Raycast layer, so raycasts that
            // skip that layer by default pass through it.
            Box(sensor, 0.5f, 0.5f, true).gameObject.layer = IgnoreRaycast;
            RaySensor rs = sensor.GetComponent<RaySensor>();
            // The event is created before a persistent listener is added to it, so touching the
            // sensor calls Freeze on the freezer.
            rs.sensEnter = new UnityEvent();
            rs.sensEnter.AddPersistentListener(fr, "Freeze");
            for (int i = 0; i < 2; i++)
            {
                // Two ice bricks stand at x = -0.4 and x = 0.4, y = -1.8, each with the health
                // Levels gives ice.
                GameObject ice = Levels.Brick(l, new Vector2(-0.4f + 0.8f * i, -1.8f), MyMaterial.MyMaterialType.Ice, Levels.HealthOf(MyMaterial.MyMaterialType.Ice));
                // Levels.Brick returns the brick, and its parent is taken as the holder; the
                // IceBrick script and the freeze clips go on that holder.
                GameObject holder = ice.transform.parent.gameObject;
                holder.name = "IceBrick" + i;
                holder.AddComponent<IceBrick>();
                holder.AddComponent<Animator>()
                    .AddState(Clip("Freeze", 0.4f), "Freeze")
                    .AddState(Clip("Unfreeze", 0.4f).Event("AnimUnfreezed"), "Unfreeze");
                // The brick object starts inactive, so the ice is hidden until the freezer runs.
                ice.SetActive(false);
            }

            // Balks must come before TriggerField: field 0 looks up BalkSpawner/FieldLamp under
            // the other holder, and without it Find returns null and setting the lamp's position
            // throws.
            Fan(l);
            Rope(l);
            FreeBalk(l);
            Balks(l);
            // Field 1 sits at x = -1.5 and field 2 at x = 0.
            for (int i = 0; i < fields; i++)
                TriggerField(l, i == 0 ? -1.5f : 0f, i);
        }

        /// <summary>A fan on the left wall blowing right: child 0 its flow (a grate collider, solid while the fan is off,
        /// on "Ignore Raycast" so the fan's rays start clear of it; child 0 the flow particles), 1 its button (tag "Button"),
        /// 2 the blades, 3 a pusher block (HoldPos, ButtonPusher) that a ball knocks into the button.</summary>
        static void Fan(Level l)
        {
            // The fan sits at (-2.7, -2.6). Its solid box is 0.4 by 1, reaching x ±0.2 and y ±0.5
            // around its center.
            GameObject fan = Sprite("Fan", l.other, Vector3.zero, typeof(AudioSource));
            At(fan, -2.7f, -2.6f);
            Quiet(fan);
            Box(fan, 0.4f, 1f, false);
            fan.AddComponent<Animator>();
            // The sorting group starts at order 10. The button's events set it to 20 while pressed
            // and back to 10 when released.
            SortingGroup group = fan.AddComponent<SortingGroup>();
            group.sortingOrder = 10;
            ChangeSort sort = fan.AddComponent<ChangeSort>();
            sort.sortGroup = group;
            Fan f = fan.AddComponent<Fan>();
            f.force = 40f;
            f.fanWidth = 0.8f;
            f.maxDistance = 6f;
            f.raysNumber = 5;
            f.startSound = Sound("fan start", 0.5f);
            f.workSound = Sound("fan work", 1f);
            f.stopSound = Sound("fan stop", 0.5f);

            GameObject flow = Go("Flow", fan.transform, new Vector3(0.3f, 0f, 0f));
            flow.layer = IgnoreRaycast;
            // The flow child sits at local x = 0.3, and its 0.1 wide box is shifted -0.05, so the
            // grate covers local x 0.2 to 0.3, right against the fan's right edge at 0.2.
            Box(flow, 0.1f, 0.8f, false).offset = new Vector2(-0.05f, 0f);
            Particles(Go("FlowParticles", flow.transform), 1f).loop = true;

            // The button's 0.4 trigger sits 1.1 above the fan's center, covering y 0.9 to 1.3,
            // above the fan's top edge at 0.5.
            GameObject button = Sprite("FanButton", fan.transform, new Vector3(0f, 1.1f, 0f));
            button.tag = "Button";
            Box(button, 0.4f, 0.4f, true);
            button.AddComponent<Animator>()
                .AddState(Clip("Press", 0.2f), "Press")
                .AddState(Clip("Unpress", 0.2f), "Unpress");
            MyButton mb = button.AddComponent<MyButton>();
            // The button starts released, so the fan starts off.
            mb.state = false;
            // All three events are created, even the unused toggle event, so none of them is left
            // null.
            mb.toggleMethods = new UnityEvent();
            mb.pushMethods = new UnityEvent();
            mb.pullMethods = new UnityEvent();
            // Pressing calls TurnOn and sets the sort order to 20; releasing calls TurnOff and
            // sets it back to 10.
            mb.pushMethods.AddPersistentListener(f, "TurnOn");
            mb.pushMethods.AddPersistentListener(sort, "ChangeSortOrder", 20);
            mb.pullMethods.AddPersistentListener(f, "TurnOff");
            mb.pullMethods.AddPersistentListener(sort, "ChangeSortOrder", 10);

            // The blades are a trigger on Ignore Raycast, so they neither stop balls nor block the
            // fan's rays.
            Box(Go("Blades", fan.transform, new Vector3(0.4f, 0f, 0f)), 0.1f, 0.6f, true).gameObject.layer = IgnoreRaycast;

            // The pusher sits to the right of the button: local x 0.6, covering 0.4 to 0.8 against
            // the button's -0.2 to 0.2. It has no gravity, mass 1.5 and drag 3, and HoldPos pulls
            // it back with P 40 and D 100.
            GameObject pusher = Sprite("Pusher", fan.transform, new Vector3(0.6f, 1.1f, 0f));
            Body(pusher, 0f, 1.5f, 3f);
            Box(pusher, 0.4f, 0.4f, false);
            pusher.AddComponent<ButtonPusher>();
            HoldPos hold = pusher.AddComponent<HoldPos>();
            hold.paramPD = new HoldPos.PDParam { P = 40f, D = 100f };
            // Collisions between the pusher and the fan body are listed for ColliderIgnore.
            pusher.AddComponent<ColliderIgnore>().objs = new[] { fan };
        }

        /// <summary>A rope from the ceiling (LineRenderer): child 0 the cluster hanging on it (a brick holder whose brick is
        /// anchor 2: smash it and the rope lets go), 1 the joints (hinged one to the next, the last also to anchor 2),
        /// 2 anchor 1 (pinned by a TargetJoint2D at the rope's position).</summary>
        static void Rope(Level l)
        {
            const int count = 4;
            const float length = 1.2f, width = 0.08f;
            // Four pieces over 1.2 give a piece length of 0.3.
            float piece = length / count;
            GameObject rope = Go("Rope", l.other, typeof(LineRenderer));
            At(rope, -2.5f, 4.9f);

            // The brick's center is put BrickHeight / 2 below the rope's end at 4.9 - 1.2 = 3.7,
            // so its top edge meets the last hinge exactly.
            GameObject brick = Levels.Brick(l, new Vector2(-2.5f, 4.9f - length - Levels.BrickHeight / 2f), MyMaterial.MyMaterialType.Wood, Levels.HealthOf(MyMaterial.MyMaterialType.Wood));
            Transform cluster = brick.transform.parent;
            cluster.name = "RopeCluster";
            // The cluster is reparented with its world position kept, and before the holder and
            // anchor 1 exist, so it becomes the rope's child 0.
            cluster.SetParent(rope.transform, true);
            BrickScript bs = brick.GetComponent<BrickScript>();
            // The brick cannot be broken, gets a default regulator and no disturbance amplitude,
            // and then is given gravity scale 1, mass 0.3 and drag 1, so it hangs on the joints.
            bs.breakeble = false;
            bs.regulator = new BrickScript.PDParam();
            bs.disturbAmpl = 0f;
            Rigidbody2D anchor2 = brick.GetComponent<Rigidbody2D>();
            anchor2.gravityScale = 1f;
            anchor2.mass = 0.3f;
            anchor2.drag = 1f;

            Transform holder = Go("RopeHolder", rope.transform).transform;
            GameObject a1 = Go("Anchor1", rope.transform, typeof(TargetJoint2D));
            // Anchor 1 has no gravity and carries the TargetJoint2D; joint 0 hangs from its
            // center.
            Rigidbody2D anchor1 = Body(a1, 0f, 1f, 0f);
            Rigidbody2D previous = anchor1;
            for (int i = 0; i < count; i++)
            {
                // Joint i sits at local y = -0.3 * i: 0, -0.3, -0.6 and -0.9.
                GameObject joint = Go("Joint (" + i + ")", holder, new Vector3(0f, -piece * i, 0f), typeof(HingeJoint2D));
                Body(joint, 1f, 0.1f, 1f);
                CapsuleCollider2D c = joint.AddComponent<CapsuleCollider2D>();
                // Each capsule is 0.08 wide and 0.38 long, offset by -0.15, so it runs from its
                // own pivot down to the next one and overlaps that one by the rope width.
                c.size = new Vector2(width, piece + width);
                c.offset = new Vector2(0f, -piece / 2f);
                HingeJoint2D hj = joint.GetComponent<HingeJoint2D>();
                hj.connectedBody = previous;
                hj.autoConfigureConnectedAnchor = false;
                // Joint 0 hangs from anchor 1's center. Every later joint hangs from (0, -0.3) on
                // the joint before it, that joint's bottom end.
                hj.connectedAnchor = i > 0 ? new Vector2(0f, -piece) : Vector2.zero;
                previous = joint.GetComponent<Rigidbody2D>();
            }
            // The last joint, at -0.9, gets a second hinge at its own (0, -0.3), that is at y
            // -1.2. It ties to the brick's top center (0, BrickHeight / 2).
            HingeJoint2D end = previous.gameObject.AddComponent<HingeJoint2D>();
            end.connectedBody = anchor2;
            end.autoConfigureConnectedAnchor = false;
            end.anchor = new Vector2(0f, -piece);
            end.connectedAnchor = new Vector2(0f, Levels.BrickHeight / 2f);

            // The Rope script is given the same count, length, holder and anchors used to build
            // the chain, so a change above must be made here too.
            Rope r = rope.AddComponent<Rope>();
            r.width = width;
            r.jointCount = count;
            r.ropeLength = length;
            r.ropeHolder = holder;
            r.anchor1 = anchor1;
            r.anchor2 = anchor2;
        }

        /// <summary>A free balk lying on the right two bricks of the top row (it falls when they go): FreeBalkSpawn's
        /// child 0, with a solid and a trigger collider, and its shadow as the last child (ShadowCast).</summary>
        static void FreeBalk(Level l)
        {
            GameObject spawn = Go("FreeBalkSpawn", l.other, typeof(FreeBalkSpawn));
            // The spawn sits at (2, 3.9), 0.3 above the top brick row at 3.6.
            At(spawn, 2f, 3.9f);
            GameObject balk = Sprite("FreeBalk", spawn.transform, Vector3.zero);
            // Gravity scale 1, mass 0.3 and drag 1, so the balk drops once its bricks are gone.
            // Box adds a new collider on each call, which gives a solid 0.2 box and a slightly
            // taller 0.3 trigger on the same object.
            Body(balk, 1f, 0.3f, 1f);
            Box(balk, 1.4f, 0.2f, false);
            Box(balk, 1.4f, 0.3f, true);
            FreeBalkScript fb = balk.AddComponent<FreeBalkScript>();
            fb.groundedDrag = 10f;
            fb.groundedAngDrag = 10f;
            fb.flyDrag = 0.2f;
            fb.flyAngDrag = 0.5f;
            // The shadow shift equals the shadow child's local offset (0.1, -0.1). That child is
            // created last, so it stays the last child.
            balk.AddComponent<ShadowCast>().shadowShift = new Vector3(0.1f, -0.1f, 0f);
            Sprite("FreeBalkShadow", balk.transform, new Vector3(0.1f, -0.1f, 0f));
        }

        /// <summary>An EmptySpawner that respawns the balks it holds: a rotary balk (pinned holder with a TargetJoint2D,
        /// child 0 the balk hinged to it) and a fixed balk (hinged in place, its angle held by FixedBalkScript).</summary>
        static void Balks(Level l)
        {
            GameObject spawner = Go("BalkSpawner", l.other, typeof(EmptySpawner));
            GameObject rotary = Go("RotaryBalk", spawner.transform, typeof(TargetJoint2D));
            At(rotary, 0.7f, 1.2f);
            // The rotary holder has no gravity and acts as the axis; the beam child's hinge ties
            // to it, and angular drag 0.5 lets the beam keep turning.
            Rigidbody2D axis = Body(rotary, 0f, 1f, 0f);
            rotary.AddComponent<RotaryBalk>();
            GameObject beam = Sprite("RotaryBeam", rotary.transform, Vector3.zero, typeof(HingeJoint2D));
            Rigidbody2D rb = Body(beam, 0f, 0.5f, 0f);
            rb.angularDrag = 0.5f;
            Box(beam, 1.4f, 0.15f, false);
            beam.GetComponent<HingeJoint2D>().connectedBody = axis;

            // The fixed balk's hinge has no connected body, so it turns about a fixed point in the
            // world. It starts tilted 10 degrees, with FixedBalkScript's PD values 5 and 20 and
            // angular drag 2.
            GameObject fixedBalk = Sprite("FixedBalk", spawner.transform, Vector3.zero, typeof(HingeJoint2D));
            At(fixedBalk, -1.4f, 1.2f);
            fixedBalk.transform.rotation = Quaternion.Euler(0f, 0f, 10f);
            Body(fixedBalk, 0f, 0.5f, 0f).angularDrag = 2f;
            Box(fixedBalk, 1.2f, 0.15f, false);
            fixedBalk.AddComponent<FixedBalkScript>().paramPD = new FixedBalkScript.PDParam { holdPosP = 5f, holdPosD = 20f };
            // The lamp is made here but not put in objsForSpawn. TriggerField finds it under this
            // exact name and parent.
            Sprite("FieldLamp", spawner.transform, new Vector3(0f, 5.2f, 0f));

            spawner.GetComponent<EmptySpawner>().objsForSpawn = new[] { rotary, fixedBalk };
        }

        /// <summary>A field (trigger, FieldTrigger: wins a trigger when a block settles on it; HierarchyChanger moves the
        /// field lamp onto it) and its TriggerBlock just below it: a ball hitting the block from below knocks it in.</summary>
        static void TriggerField(Level l, float x, int index)
        {
            // The field is a 1 by 1 trigger at (x, 0.3), covering y -0.2 to 0.8.
            GameObject field = Sprite("Field" + (index + 1), l.other, Vector3.zero, typeof(HierarchyChanger));
            At(field, x, 0.3f);
            Box(field, 1f, 1f, true);
            FieldTrigger ft = field.AddComponent<FieldTrigger>();
            // The placement tolerance is 0.05 and the hold time 0.5 seconds.
            ft.placedRange = 0.05f;
            ft.plcedTime = 0.5f;
            ft.triggeredMethods = new UnityEvent();
            ft.untriggeredMethods = new UnityEvent();
            // Each field adds and takes back one win trigger on the GameControl, which Mechanisms
            // set to need as many triggers as there are fields.
            ft.triggeredMethods.AddPersistentListener(l.game, "WinTriggerPush");
            ft.untriggeredMethods.AddPersistentListener(l.game, "WinTriggerPull");
            // Only the first field gets the lamp. It is placed 0.6 above the field, and on trigger
            // the HierarchyChanger's entry 0 moves it under the field as its first child.
            if (index == 0)
            {
                Transform lamp = l.other.Find("BalkSpawner").Find("FieldLamp");
                lamp.position = field.transform.position + new Vector3(0f, 0.6f, 0f);
                Set(field.GetComponent<HierarchyChanger>(), "data", new[]
                {
                    new HierarchyChanger.HierarchyChangerData { transform = lamp, newParent = field.transform, newSiblingIndex = 0 }
                });
                ft.triggeredMethods.AddPersistentListener(field.GetComponent<HierarchyChanger>(), "ChageHierarchy", 0);
            }
            else
                Set(field.GetComponent<HierarchyChanger>(), "data", new HierarchyChanger.HierarchyChangerData[0]);

            GameObject block = Sprite("TriggerBlock" + (index + 1), l.other, Vector3.zero, typeof(TriggerBlock));
            // The block's 0.6 box at y = -0.65 spans -0.95 to -0.35, 0.15 under the field's bottom
            // edge. With no gravity, mass 10 and drag 4 it stays put until a ball knocks it up.
            At(block, x, -0.65f);
            block.tag = "TriggerBlock";
            Body(block, 0f, 10f, 4f);
            Box(block, 0.6f, 0.6f, false);
        }

        // ---- shared parts ----

        static void BossTiming(GameControl game, float delay, float time, float delta)
        {
            game.bossSpawnDelay = delay;
            game.bossSpawnTime = time;
            game.bossSpawnTimeDelta = delta;
        }

        /// <summary>Rows of rock and wood bricks, cols of them from x = left, one row at each y.</summary>
        static void BrickRows(Level l, float left, int cols, params float[] rows)
        {
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < cols; c++)
                {
                    // A checkerboard: rock where row plus column is even, wood otherwise. Row 0
                    // starts with rock and row 1 with wood.
                    MyMaterial.MyMaterialType m = (r + c) % 2 == 0 ? MyMaterial.MyMaterialType.Rock : MyMaterial.MyMaterialType.Wood;
                    // Columns are BrickWidth plus a 0.04 gap apart.
                    Levels.Brick(l, new Vector2(left + (Levels.BrickWidth + 0.04f) * c, rows[r]), m, Levels.HealthOf(m));
                }
        }

        static GameObject Sprite(string name, Transform parent, Vector3 localPosition, params Type[] more)
        {
            // The same name is used for the object and for the art lookup, so renaming a sprite
            // object changes which art it gets. Extra component types are added after the
            // SpriteRenderer.
            GameObject go = Go(name, parent, localPosition, typeof(SpriteRenderer));
            go.GetComponent<SpriteRenderer>().sprite = Art(name);
            foreach (Type t in more)
                go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// Sets the world position and keeps the object's z.
        /// </summary>
        static void At(GameObject go, float x, float y) => go.transform.position = new Vector3(x, y, go.transform.position.z);

        static AudioSource Quiet(GameObject go)
        {
            // Returns the AudioSource with play on awake off, so callers can set its clip.
            AudioSource a = Need<AudioSource>(go);
            a.playOnAwake = false;
            return a;
        }

        static PlaySoundScript Sounds(GameObject go, params AudioClip[] clips)
        {
            PlaySoundScript p = go.AddComponent<PlaySoundScript>();
            Quiet(go);
            // Base volume 0.6 with 0.02 added per parameter, and pitch 1 varied by up to 0.1.
            // childPss is an empty array rather than null.
            p.baseVolume = 0.6f;
            p.volumePerParam = 0.02f;
            p.basePitch = 1f;
            p.pitchRand = 0.1f;
            p.sounds = clips;
            p.childPss = new PlaySoundScript[0];
            return p;
        }

        /// <summary>
        /// Returns the system so callers can set loop on it.
        /// </summary>
        static ParticleSystem Particles(GameObject go, float duration)
        {
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ps.duration = duration;
            return ps;
        }

        static Rigidbody2D Body(GameObject go, float gravity, float mass, float drag)
        {
            Rigidbody2D rb = Need<Rigidbody2D>(go);
            rb.gravityScale = gravity;
            rb.mass = mass;
            rb.drag = drag;
            return rb;
        }

        static BoxCollider2D Box(GameObject go, float w, float h, bool trigger)
        {
            // Each call adds a new collider, so two calls on one object give it two colliders.
            BoxCollider2D c = go.AddComponent<BoxCollider2D>();
            c.size = new Vector2(w, h);
            c.isTrigger = trigger;
            return c;
        }

        static CircleCollider2D Circle(GameObject go, float radius, bool trigger)
        {
            CircleCollider2D c = go.AddComponent<CircleCollider2D>();
            c.radius = radius;
            c.isTrigger = trigger;
            return c;
        }
    }
}
