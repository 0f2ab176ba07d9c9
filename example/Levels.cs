// The 60 level scenes (build indexes 2..61): the skeleton every level shares, and the content of level kinds 1
// (bricks) and 5 (infinity game). Kinds 2, 3 and 4 are built by LevelContent from the parts exposed here.
// World units: the play field is x in [-3, 3], y in [-5, 5]; the platform at y = -4, the LooserLine at y = -5.5.
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static Example.Kit;
using Mat = MyMaterial.MyMaterialType;

namespace Example
{
    /// <summary>The parts of one level scene, for the content builders.</summary>
    public class Level
    {
        public int number, kind;
        public GameControl game;      // on the canvas
        public Transform canvas;      // the GameControl canvas (its nine children, see GameControl.Start)
        public Transform bricks;      // child 2 (BrickSpawn)
        public Transform player;      // child 3 (PlayerController)
        public Transform bosses;      // child 4 (BossSpawn)
        public Transform bonuses;     // child 6, tag "Bonuses"
        public Transform other;       // child 7 (gets Respawn on each new game)
        public Transform spiders;     // child 8 (SpiderSpawner)
    }

    public static class Levels
    {
        public const float BrickWidth = 0.76f, BrickHeight = 0.36f;

        // Ball damage factors by material (Platform, Wall, Rock, Wood, Sand, Iron, Ice, Rope, Other, Steel, Chease, rubber).
        static readonly float[] ballDamage = { 0f, 0f, 0.6f, 1f, 1.5f, 0.35f, 1.2f, 0f, 1f, 0f, 3f, 0.8f };

        /// <summary>Builds level number level (1..60), the scene at build index level + 1.</summary>
        public static void Build(int level)
        {
            // kind cycles through 1..5 over consecutive levels: level 7 is kind 2, level 60 is
            // kind 5.
            var l = new Level { number = level, kind = (level - 1) % 5 + 1 };
            Skeleton(l);
            switch (l.kind)
            {
                case 1:
                    l.game.toWinBricks = true;
                    BricksLevel(l);
                    break;
                case 5:
                    l.game.infinityGame = true;
                    InfinityLevel(l);
                    break;
                default:
                    // Kinds 2 and 3 are won by worms, and kind 4 by triggers.
                    l.game.toWinWorms = l.kind == 2 || l.kind == 3;
                    l.game.toWinTriggers = l.kind == 4;
                    LevelContent.Build(l);
                    break;
            }
        }

        // ---------------------------------------------------------------- small parts

        static GameObject Spr(string name, Transform parent, Vector3 pos, string art, bool shown = true)
        {
            GameObject go = Go(name, parent, pos, typeof(SpriteRenderer));
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            sr.sprite = Art(art);
            sr.enabled = shown;
            return go;
        }

        static AudioSource Quiet(GameObject go, AudioClip clip = null)
        {
            AudioSource a = Need<AudioSource>(go);
            a.playOnAwake = false;
            a.clip = clip;
            return a;
        }

        static ParticleSystem Particles(GameObject go, float duration)
        {
            ParticleSystem ps = Need<ParticleSystem>(go);
            ps.duration = duration;
            return ps;
        }

        /// <summary>A particle burst with ParticleEffect (ball contact and blast, bullet death).</summary>
        static GameObject Effect(string name, Transform parent, float duration)
        {
            GameObject go = Go(name, parent, typeof(ParticleSystem), typeof(ParticleEffect));
            Particles(go, duration);
            return go;
        }

        /// <summary>A CrashScript burst (brick and ice crash): particles and a random sound.</summary>
        static GameObject Crash(string name, Transform parent, string sound)
        {
            GameObject go = Go(name, parent, typeof(ParticleSystem), typeof(CrashScript));
            Particles(go, 0.6f);
            Quiet(go);
            CrashScript cs = go.GetComponent<CrashScript>();
            cs.baseVolume = 0.8f;
            cs.volumeRand = 0.1f;
            cs.basePitch = 1f;
            cs.pitchRand = 0.1f;
            cs.sounds = new[] { Sound(sound + " 1", 0.4f), Sound(sound + " 2", 0.4f) };
            return go;
        }

        static PlaySoundScript Sounds(GameObject go, float baseVolume, float volumePerParam, params AudioClip[] clips)
        {
            Quiet(go);
            PlaySoundScript pss = Need<PlaySoundScript>(go);
            pss.baseVolume = baseVolume;
            pss.volumePerParam = volumePerParam;
            pss.basePitch = 1f;
            pss.pitchPerParam = 0.02f;
            pss.pitchRand = 0.05f;
            pss.sounds = clips;
            pss.childPss = new PlaySoundScript[0];
            return pss;
        }

        static Text Txt(string name, Transform parent, Vector2 pos, string text = "", int size = 40)
        {
            Text t = Label(name, parent, text);
            t.transform.localPosition = pos;
            t.fontSize = size;
            t.font = new Font("Bugs");
            return t;
        }

        static Button Btn(string name, Transform parent, Vector2 pos, UnityEngine.Object target, string method, object arg = null)
        {
            Button b = Button(name, parent, target, method, arg);
            b.transform.localPosition = pos;
            b.GetComponent<Image>().sprite = Art("button " + name);
            return b;
        }

        static Image Img(string name, Transform parent, Vector2 pos, string art)
        {
            Image i = Ui(name, parent, typeof(Image)).GetComponent<Image>();
            i.transform.localPosition = pos;
            i.sprite = Art(art);
            return i;
        }

        static Canvas UiCanvas(GameObject go, int order)
        {
            Canvas c = Need<Canvas>(go);
            c.sortingOrder = order;
            return c;
        }

        // ---------------------------------------------------------------- prefabs

        /// <summary>The balls a level uses: spare and free balls are rubber; bonuses and shops change them.</summary>
        class Balls
        {
            public GameObject rubber, rock, wood, snow, shuriken;
        }

        static Balls MakeBalls()
        {
            var b = new Balls();
            // The rubber ball is made first because the builders of the other four read b.rubber
            // as the ball they turn back into.
            b.rubber = Host.MakePrefab(null, () => Ball("Ball", null, Vector3.zero, BallScript.BallType.Rubber, 1f, 0, null));
            b.rock = Host.MakePrefab(null, () => Ball("RockBall", null, Vector3.zero, BallScript.BallType.Rock, 2.5f, 20, b.rubber));
            b.wood = Host.MakePrefab(null, () => Ball("WoodBall", null, Vector3.zero, BallScript.BallType.Wooden, 1.6f, 30, b.rubber));
            b.snow = Host.MakePrefab(null, () => Ball("SnowBall", null, Vector3.zero, BallScript.BallType.Snow, 0.8f, 12, b.rubber));
            b.shuriken = Host.MakePrefab(null, () => Ball("ShurikenBall", null, Vector3.zero, BallScript.BallType.Shuriken, 3f, 25, b.rubber));
            return b;
        }

        /// <summary>
        /// One shared material with bounciness 1 is used by every ball collider.
        /// </summary>
        static readonly PhysicsMaterial2D Bouncy = new PhysicsMaterial2D { name = "Bouncy", bounciness = 1f };

        /// <summary>A ball: children 0 the body (trail; its child 0 the sprite), 1 contact burst, 2 blast burst.
        /// hits: how many brick hits before it turns back into the rubber ball (0: never).</summary>
        static GameObject Ball(string name, Transform parent, Vector3 pos, BallScript.BallType type, float power, int hits, GameObject rubber)
        {
            GameObject go = Go(name, parent, pos, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator), typeof(AudioSource), typeof(PlaySoundScript), typeof(BallScript));
            go.tag = "Ball";
            Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.mass = 1f;
            go.GetComponent<CircleCollider2D>().radius = 0.15f;
            go.GetComponent<CircleCollider2D>().sharedMaterial = Bouncy;
            go.GetComponent<Animator>().AddState(Clip("Bounce", 0.2f), "Bounce");
            Sounds(go, 0.3f, 0.05f, Sound("ball hit 1", 0.2f), Sound("ball hit 2", 0.2f), Sound("ball hit 3", 0.2f));
            GameObject body = Go("Body", go.transform, typeof(TrailRenderer));
            Spr("BallSprite", body.transform, Vector3.zero, "ball " + type.ToString().ToLowerInvariant());
            Effect("ContactFX", go.transform, 0.3f);
            Effect("BlastFX", go.transform, 0.8f);

            BallScript bs = go.GetComponent<BallScript>();
            bs.ballType = type;
            bs.launchSpeed = new Vector2(2f, 6f);
            bs.minSpeed = 5f;
            bs.maxSpeed = 9f;
            bs.bossHitSize = 0.6f;
            // Boss damage scales with power: 1.25 for the rock ball and 1.5 for the shuriken.
            bs.bossDamageFactor = 0.5f * power;
            // A hit count of 0 becomes a counter too large to run out in play, so the rubber ball
            // never reverts.
            bs.hitCounter = hits > 0 ? hits : 1000000;
            bs.blastRadius = 1.2f;
            bs.deathTime = 0.5f;
            bs.dieingSound = Sound("ball lost", 0.6f);
            bs.rotationEffect = type == BallScript.BallType.Shuriken ? 720f : 20f;
            bs.prefRubberBall = rubber;
            // The collParam array is indexed by (int)MyMaterialType, so ballDamage must list the
            // materials in the enum's order. Each factor is scaled by the ball's power. For
            // example, the rock ball (power 2.5) gets 1 * 2.5 = 2.5 against wood and 0.35 * 2.5 =
            // 0.875 against iron.
            bs.collParam = new BallScript.ColissionParam[ballDamage.Length];
            for (int i = 0; i < ballDamage.Length; i++)
            {
                bs.collParam[i].function = BallScript.CollFunc.Mul;
                bs.collParam[i].parameter = 1f;
                bs.collParam[i].damageFactor = ballDamage[i] * power;
            }
            // These overrides must come after the loop, because the loop writes every entry as Mul
            // with parameter 1.
            bs.collParam[(int)Mat.Platform].function = BallScript.CollFunc.Add;
            bs.collParam[(int)Mat.Platform].parameter = 0.2f;
            bs.collParam[(int)Mat.Sand].parameter = 0.9f;
            bs.collParam[(int)Mat.Chease].parameter = 0.8f;
            bs.collParam[(int)Mat.rubber].parameter = 1.15f;
            // A snow ball does no damage to ice. This line also has to follow the loop, or the
            // loop would overwrite it.
            if (type == BallScript.BallType.Snow)
                bs.collParam[(int)Mat.Ice].damageFactor = 0f;
            return go;
        }

        /// <summary>A bonus kept inside a brick and dropped when the brick is smashed: children 0 icon, 1 glow, 2 ring.</summary>
        public static GameObject BonusPrefab(BonusScript.BonusType type, int coins = 0)
        {
            return Host.MakePrefab(null, () =>
            {
                string art = "bonus " + type;
                // The bonus sprite starts hidden while the bonus sits inside its brick.
                GameObject go = Spr("Bonus" + type, null, Vector3.zero, art, false);
                go.tag = "Bonus";
                go.AddComponent<AudioSource>().playOnAwake = false;
                go.AddComponent<Animation>().clip = Clip("BonusSpin", 1f);
                go.GetComponent<Animation>().playAutomatically = false;
                BonusScript bs = go.AddComponent<BonusScript>();
                bs.bonus = type;
                bs.coinCost = coins;
                bs.dropSpeedBase = 1.6f;
                bs.dropSpeedRandom = 0.3f;
                bs.colliderSize = 0.2f;
                bs.fallingSound = Sound("bonus falling", 1f);
                bs.CathSound = Sound("bonus caught", 0.5f);
                Spr("Icon", go.transform, Vector3.zero, art + " icon");
                Spr("Glow", go.transform, Vector3.zero, "bonus glow");
                Spr("Ring", go.transform, Vector3.zero, "bonus ring");
                return go;
            });
        }

        static GameObject MakeFloatText()
        {
            return Host.MakePrefab(null, () =>
            {
                GameObject go = Ui("FloatText", null, typeof(Text), typeof(FloatTextScript));
                go.GetComponent<Text>().fontSize = 40;
                FloatTextScript ft = go.GetComponent<FloatTextScript>();
                ft.startSpeed = 2f;
                ft.deceleration = 0.5f;
                ft.maxDistance = 1f;
                ft.liveTime = 1.5f;
                ft.color = new[] { Color.red, new Color(1f, 0.5f, 0f), new Color(1f, 0.92f, 0.016f), Color.green };
                return go;
            });
        }

        static GameObject MakeBullet()
        {
            return Host.MakePrefab(null, () =>
            {
                GameObject go = Spr("Bullet", null, Vector3.zero, "bullet");
                go.tag = "Bullet";
                Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;
                rb.mass = 0.1f;
                go.AddComponent<BoxCollider2D>().size = new Vector2(0.08f, 0.2f);
                Bullet b = go.AddComponent<Bullet>();
                b.startSpeed = new Vector2(0f, 10f);
                b.baseDamage = 15f;
                b.bossHitSize = 0.5f;
                b.collParam = new float[ballDamage.Length];
                for (int i = 0; i < ballDamage.Length; i++)
                    b.collParam[i] = ballDamage[i];
                b.deathEffect = Effect("BulletDeath", go.transform, 0.3f).GetComponent<ParticleEffect>();
                return go;
            });
        }

        static GameObject MakeSpider()
        {
            return Host.MakePrefab(null, () =>
            {
                GameObject go = Spr("Spider", null, Vector3.zero, "spider");
                CircleCollider2D c = go.AddComponent<CircleCollider2D>();
                c.radius = 0.12f;
                c.isTrigger = true;
                go.AddComponent<Animator>()
                    .AddState(Clip("Move", 0.5f), "Move", loop: true)
                    .AddState(Clip("Die", 1f), "Die");
                Sounds(go, 0.7f, 0f, Sound("spider squashed", 0.5f));
                go.AddComponent<Spider>();
                Go("Sensor", go.transform, new Vector3(0.25f, 0f, 0f));
                Spr("SpiderShadow", go.transform, new Vector3(0.03f, -0.03f, 0f), "spider shadow");
                // The spider prefab is inactive; SpiderSpawner creates the instances.
                go.SetActive(false);
                return go;
            });
        }

        // ---------------------------------------------------------------- bricks

        static string ArtOf(Mat m) => m.ToString().ToLowerInvariant() + " brick";

        /// <summary>A brick under level.bricks at a world position: a holder (BrickPlacer; children 0 the brick,
        /// 1 the detonator blast, 2 damage chips, 3 ice crash, 4 crash) whose child 0 is returned: the brick, tagged
        /// "Brick", with BrickScript, Rigidbody2D (held in place by the BrickScript regulator), three BoxCollider2D
        /// (normal, armored, ice), MyMaterial, PlaySoundScript, Animator (Freeze/Unfreeze), children 0 armor,
        /// last shadow (a bonus goes between them: see Bonus). An IceBrick goes on the holder.</summary>
        public static GameObject Brick(Level level, Vector2 position, MyMaterial.MyMaterialType material, float health)
        {
            GameObject holder = Go("BrickHolder", level.bricks, position, typeof(BrickPlacer));
            // The grid size is kept equal to the pitch in BrickRows (size plus 0.04).
            holder.GetComponent<BrickPlacer>().gridSize = new Vector3(BrickWidth + 0.04f, BrickHeight + 0.04f, 1f);

            GameObject brick = Spr("Brick", holder.transform, Vector3.zero, ArtOf(material));
            brick.tag = "Brick";
            Rigidbody2D rb = brick.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.mass = 20f;
            rb.drag = 1f;
            var size = new Vector2(BrickWidth, BrickHeight);
            brick.AddComponent<BoxCollider2D>().size = size;
            BoxCollider2D armor = brick.AddComponent<BoxCollider2D>();
            armor.size = size + new Vector2(0.04f, 0.04f);
            armor.enabled = false;
            BoxCollider2D ice = brick.AddComponent<BoxCollider2D>();
            ice.size = size + new Vector2(0.08f, 0.08f);
            ice.enabled = false;
            brick.AddComponent<MyMaterial>().material = material;
            Sounds(brick, 0.4f, 0.05f, Sound(ArtOf(material) + " hit 1", 0.3f), Sound(ArtOf(material) + " hit 2", 0.3f));
            brick.AddComponent<Animator>()
                .AddState(Clip("Freeze", 0.3f).Event("AnimFrozen"), "Freeze")
                .AddState(Clip("Unfreeze", 0.3f), "Unfreeze");
            Inactive(Spr("Armor", brick.transform, Vector3.zero, "brick armor"));
            Spr("Shadow", brick.transform, new Vector3(0.05f, -0.05f, 0f), "brick shadow");

            BrickScript bs = brick.AddComponent<BrickScript>();
            bs.brickMaterial = material;
            // Only steel is unbreakable. Kind 1 levels count only breakable bricks toward winning.
            bs.breakeble = material != Mat.Steel;
            bs.startHealth = health;
            bs.actHealth = health;
            // The floor is 5% of health but never below 1. Steel gets 50, sand 1.5 and chease 1.
            bs.minimalDamage = Mathf.Max(1f, health * 0.05f);
            bs.armorPercent = 0.6f;
            bs.frozenTime = 6f;
            bs.respawnTime = 25f;
            bs.respawnRndTime = 5f;
            bs.regulator = new BrickScript.PDParam { holdPosP = 4000f, holdPosD = 20000f };
            string art = ArtOf(material);
            // The stages are ordered by descending percent (0.66, 0.33, 0). Detonator relies on
            // this array having three entries.
            bs.sprites = new[]
            {
                new BrickScript.DamageRender { body = Art(art), shadow = Art("brick shadow"), percent = 0.66f },
                new BrickScript.DamageRender { body = Art(art + " cracked"), shadow = Art("brick shadow cracked"), percent = 0.33f },
                new BrickScript.DamageRender { body = Art(art + " broken"), shadow = Art("brick shadow broken"), percent = 0f },
            };
            bs.cheaseSprite = Art("chease brick");
            bs.spriteChangeSound = Sound("brick cracks", 0.3f);

            GameObject blast = Go("DetonatorBlast", holder.transform, typeof(ParticleSystem), typeof(AudioSource));
            Particles(blast, 0.8f);
            Quiet(blast, Sound("detonator blast", 1f));
            bs.damageParts = Particles(Go("DamageChips", holder.transform, typeof(ParticleSystem)), 0.4f);
            Crash("IceCrash", holder.transform, "ice crash");
            Crash("Crash", holder.transform, art + " crash");
            return brick;
        }

        /// <summary>Puts a bonus (a BonusScript prefab) inside a brick, between its armor and its shadow.</summary>
        public static GameObject Bonus(GameObject brick, GameObject bonusPrefab)
        {
            GameObject b = UnityEngine.Object.Instantiate(bonusPrefab, brick.transform);
            b.name = bonusPrefab.name;
            b.transform.localPosition = Vector3.zero;
            // After Instantiate the bonus is the brick's last child. Index childCount - 2 moves it
            // in front of the shadow: armor, shadow, bonus (count 3) becomes armor, bonus, shadow.
            // This keeps the shadow last even when more than one bonus is added.
            b.transform.SetSiblingIndex(brick.transform.childCount - 2);
            return b;
        }

        /// <summary>Makes a brick a detonator: when smashed it blasts the bricks, bosses and bodies around.</summary>
        public static void Detonator(GameObject brick, float radius = 1.3f, float damage = 120f)
        {
            BrickScript bs = brick.GetComponent<BrickScript>();
            bs.detonator = true;
            bs.detonateRadius = radius;
            bs.detonateDamage = damage;
            brick.GetComponent<SpriteRenderer>().sprite = Art("detonator brick");
            // Detonator must run after Brick, which creates bs.sprites. Each damage stage i (0..2)
            // gets the sprite "detonator brick i" in place of its material sprite.
            for (int i = 0; i < bs.sprites.Length; i++)
                bs.sprites[i].body = Art("detonator brick " + i);
        }

        public static float HealthOf(Mat m)
        {
            switch (m)
            {
                case Mat.Sand: return 30f;
                case Mat.Wood: return 60f;
                case Mat.Rock: return 110f;
                case Mat.Iron: return 180f;
                case Mat.Ice: return 40f;
                case Mat.Chease: return 20f;
                case Mat.rubber: return 80f;
                case Mat.Steel: return 1000f;
                default: return 60f;
            }
        }

        // ---------------------------------------------------------------- the skeleton

        static void Skeleton(Level l)
        {
            Balls balls = MakeBalls();
            GameObject floatText = MakeFloatText();

            // Cameras: the main camera blurs the game while paused; the UI camera draws the in-game menus.
            GameObject cam = Go("Main Camera", null, new Vector3(0f, 0f, -10f), typeof(Camera), typeof(BlurOptimized));
            cam.tag = "MainCamera";
            cam.GetComponent<BlurOptimized>().enabled = false;
            GameObject uiCam = Go("UI Camera", null, new Vector3(0f, 0f, -10f), typeof(Camera));
            uiCam.tag = "UIcam";

            MakeInGameMenus(balls);

            // The GameControl canvas and its nine children, in the order GameControl.Start reads them.
            GameObject canvas = Ui("GameCanvas", null, typeof(Canvas));
            UiCanvas(canvas, 0);
            GameControl gc = canvas.AddComponent<GameControl>();
            gc.bossSpawnDelay = 5f;
            gc.bossSpawnTime = 20f;
            gc.bossSpawnTimeDelta = 5f;
            gc.floatTextPref = floatText;
            gc.pauseSpeed = 2f;
            // The track is picked by half (1 for levels 1..30, 2 for 31..60) and by kind. For
            // example, level 37 plays "level music 2-2".
            gc.levelMusic = Sound("level music " + ((l.number - 1) / 30 + 1) + "-" + l.kind, 120f);
            // One step down is exactly one row pitch, the same 0.40 that BrickRows uses.
            gc.brickMoveDelta = new Vector3(0f, -(BrickHeight + 0.04f), 0f);
            l.game = gc;
            l.canvas = canvas.transform;

            // The canvas children must be created in exactly this order, because GameControl.Start
            // reads them by position: 0 StartDialog, 1 BallsInGame, 2 Bricks, 3 Player, 4 Bosses,
            // 5 SpareBalls, 6 Bonuses, 7 Other, 8 Spiders. Inserting or moving a child shifts
            // every later index.
            GameObject start = Ui("StartDialog", canvas.transform, typeof(Image));
            start.transform.localPosition = new Vector3(0f, -1f, 0f);
            Txt("LevelText", start.transform, new Vector2(0f, 0.8f), "", 60);
            Txt("TasksText", start.transform, new Vector2(0f, 0f), "", 36);
            Btn("Start", start.transform, new Vector2(0f, -0.9f), null, null);

            GameObject inGame = Go("BallsInGame", canvas.transform, new Vector3(0f, -3.6f, 0f));
            inGame.tag = "BallsInGame";

            l.bricks = Go("Bricks", canvas.transform, typeof(BrickSpawn)).transform;
            l.player = Player(canvas.transform, balls, MakeBullet()).transform;
            l.bosses = Go("Bosses", canvas.transform, typeof(BossSpawn)).transform;
            BossSpawn bossSpawn = l.bosses.GetComponent<BossSpawn>();
            bossSpawn.spawnPlaces = new[] { new Vector2(-2.6f, 1f), new Vector2(-2.6f, 3f), new Vector2(2.6f, 1f), new Vector2(2.6f, 3f) };
            bossSpawn.FlySpawnPlaces = new[] { new Vector2(-3.5f, 3.5f), new Vector2(3.5f, 3.5f), new Vector2(0f, 5.5f) };

            // Three spare balls beside the field (the lives shown at the right); each new ball is a copy of one.
            GameObject spare = Go("SpareBalls", canvas.transform, typeof(BallSpawn));
            // The balls left count of 3 matches the three spare balls created below.
            Set(spare.GetComponent<BallSpawn>(), "ballsLeft", 3);
            for (int i = 0; i < 3; i++)
                Ball("SpareBall", spare.transform, new Vector3(3.8f, -4.6f + 0.5f * i, 0f), BallScript.BallType.Rubber, 1f, 0, null).GetComponent<BallScript>().prefRubberBall = balls.rubber;

            GameObject bonuses = Go("Bonuses", canvas.transform, new Vector3(0f, -3f, 0f));
            bonuses.tag = "Bonuses";
            l.bonuses = bonuses.transform;
            l.other = Go("Other", canvas.transform).transform;

            GameObject spiders = Go("Spiders", canvas.transform, typeof(SpiderSpawner));
            Go("SpiderHolder", spiders.transform);
            SpiderSpawner ss = spiders.GetComponent<SpiderSpawner>();
            ss.spiderPrefab = MakeSpider();
            // The spawner starts disabled with no population, so levels that set up no spiders get
            // none.
            ss.maxPopulation = 0;
            ss.enabled = false;      // the content builder enables it, with its population, times and area, where spiders live
            l.spiders = spiders.transform;

            // The arrows shown before the bricks move down.
            GameObject arrows = Go("DownArrows", null, new Vector3(0f, 4.6f, 0f), typeof(Animator), typeof(DownArrowsCtrl));
            arrows.GetComponent<Animator>()
                .AddState(Clip("ArrowsBlink", 0.5f), "Show", loop: true)
                .AddState(Clip("ArrowsHide", 0.3f), "Show", whenTrue: false);
            for (int i = -1; i <= 1; i++)
                Spr("DownArrow", arrows.transform, new Vector3(2f * i, 0f, 0f), "down arrow", false);   // the animation fades them in

            // Walls (left, right, top), and the line below the platform where balls are lost.
            GameObject walls = Go("Walls", null);
            // A 0.5-wide wall centred at ±3.25 has its inner face at ±3, the field edge. The top
            // wall's lower face is at y = 5, and the side walls span y -6..6.
            Wall("LeftWall", walls.transform, new Vector2(-3.25f, 0f), new Vector2(0.5f, 12f));
            Wall("RightWall", walls.transform, new Vector2(3.25f, 0f), new Vector2(0.5f, 12f));
            Wall("TopWall", walls.transform, new Vector2(0f, 5.25f), new Vector2(7f, 0.5f));
            // The trigger is 9 wide, wider than the 7 units between the walls' outer faces, so no
            // lost ball passes beside it.
            GameObject looser = Go("LooserLine", null, new Vector3(0f, -5.5f, 0f), typeof(BoxCollider2D));
            looser.tag = "LooserLine";
            looser.GetComponent<BoxCollider2D>().size = new Vector2(9f, 0.5f);
            looser.GetComponent<BoxCollider2D>().isTrigger = true;

            // The side menu is built last because it reads l.player and its GunControl.
            MakeSideMenu(l, balls);
        }

        static void Wall(string name, Transform parent, Vector2 pos, Vector2 size)
        {
            GameObject w = Spr(name, parent, pos, "wall");
            w.tag = "Wall";
            w.AddComponent<BoxCollider2D>().size = size;
            w.AddComponent<MyMaterial>().material = Mat.Wall;
            Sounds(w, 0.3f, 0.05f, Sound("wall hit", 0.2f));
        }

        /// <summary>The player: children 0 platform (skin, collider, bonus catcher, gun, snot), 1 touch buttons (0 left, 1 right),
        /// then the bullets' holder, the debuff indicator and the coins text.</summary>
        static GameObject Player(Transform canvas, Balls balls, GameObject bullet)
        {
            GameObject player = Go("Player", canvas, new Vector3(0f, -4f, 0f), typeof(PlayerController));

            GameObject platform = Spr("Platform", player.transform, Vector3.zero, "platform 0");
            platform.tag = "Platform";
            Rigidbody2D rb = platform.AddComponent<Rigidbody2D>();
            rb.isKinematic = true;
            rb.gravityScale = 0f;
            platform.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 0.2f);
            platform.AddComponent<MyMaterial>().material = Mat.Platform;
            Sounds(platform, 0.4f, 0.05f, Sound("platform hit", 0.2f));
            PlatformSkinner skinner = platform.AddComponent<PlatformSkinner>();
            // Index 0 is the default skin, and skin i + 1 belongs to shop platform i. The sprites
            // are "platform 0" up to "platform N".
            skinner.skins = new Sprite[Scenes.PlatformPrices.Length + 1];   // the default skin, then one per shop platform
            for (int i = 0; i < skinner.skins.Length; i++)
                skinner.skins[i] = Art("platform " + i);
            GameObject snots = Inactive(Spr("Snots", platform.transform, Vector3.zero, "snot on platform"));

            GameObject touch = Go("TouchButtons", player.transform);
            Spr("TouchLeft", touch.transform, new Vector3(-2.4f, -0.7f, 0f), "touch left");
            Spr("TouchRight", touch.transform, new Vector3(2.4f, -0.7f, 0f), "touch right");

            GameObject bullets = Go("Bullets", player.transform);

            // The gun rides on the platform; while firing its animation calls SpawnBullet for each muzzle in turn.
            GameObject gun = Go("Gun", platform.transform, typeof(Animator), typeof(AudioSource), typeof(SortingGroup), typeof(GunControl));
            Quiet(gun);
            gun.GetComponent<Animator>()
                .AddState(Clip("GunFire", 0.25f).Event("SpawnBullet", 0).Event("SpawnBullet", 1), "Fire", loop: true, speedParameter: "FireRate")
                .AddState(Clip("GunHide", 0.3f).Event("AnimHideSound"), "Fire", whenTrue: false);
            GunControl gc = gun.GetComponent<GunControl>();
            gc.mxaNumOfBullets = 12;
            gc.fireTime = 5f;
            gc.prefBullet = bullet;
            gc.muzzles = new[]
            {
                Go("MuzzleLeft", gun.transform, new Vector3(-0.45f, 0.3f, 0f)).transform,
                Go("MuzzleRight", gun.transform, new Vector3(0.45f, 0.3f, 0f)).transform,
            };
            gc.bulletHolder = bullets.transform;
            gc.startAudio = Sound("gun show", 0.3f);
            gc.endAudio = Sound("gun hide", 0.3f);
            gc.fireAudio = new[] { Sound("gun shot 1", 0.1f), Sound("gun shot 2", 0.1f) };

            BonusCather bc = platform.AddComponent<BonusCather>();
            bc.prefRockBall = balls.rock;
            bc.prefRubberBall = balls.rubber;
            bc.prefWoodBall = balls.wood;
            bc.prefSnowBall = balls.snow;

            GameObject debuffs = Ui("DebuffIndicator", player.transform, typeof(BebuffIndicator));
            debuffs.transform.localPosition = new Vector3(-2.8f, -1.2f, 0f);
            // The five bars and the five colours in indColors are matched by index, so both lists
            // must keep the same order.
            string[] debuffNames = { "SnotDebuff", "MaggotDebuff", "ReverseDebuff", "ScaleUpBuff", "ScaleDownDebuff" };
            foreach (string n in debuffNames)
                Img(n, debuffs.transform, Vector2.zero, "debuff bar");
            BebuffIndicator bi = debuffs.GetComponent<BebuffIndicator>();
            bi.initLength = 100f;
            bi.indColors = new[] { Color.green, new Color(0.6f, 0.3f, 0.1f), new Color(1f, 0f, 1f), new Color(0f, 1f, 1f), Color.red };

            Text coins = Txt("LevelCoins", player.transform, new Vector2(2.5f, 8.8f), "+ 0", 36);

            PlayerController pc = player.GetComponent<PlayerController>();
            pc.guns = gc;
            pc.debuffIndicator = bi;
            pc.midlePosition = 0f;
            pc.moveAmplitude = 2.4f;
            pc.flippingSpeed = 720f;
            pc.snots = snots;
            pc.coins = coins;
            pc.touchSpeed = new[] { 8f, 12f, 16f };
            pc.touchOffset = new Vector2(0f, -3.5f);
            pc.touchSize = new Vector2(7f, 4f);
            pc.buttonSpeed = new[] { 5f, 8f, 11f };
            pc.buttonScaleS = 2f;
            pc.buttonScale = 1.2f;
            pc.buttonAlphaS = 0.1f;
            pc.buttonTAlpha = 0.3f;
            pc.buttonTPos = 0.6f;
            pc.touchAreaMid = 0.2f;
            return player;
        }

        /// <summary>"InGameMenus": 0 LooseMenu (with the ball shop), 1 WonMenu, 2 PauseMenu; each hides its holder (child 0).</summary>
        static void MakeInGameMenus(Balls balls)
        {
            GameObject menus = Go("InGameMenus", null);
            menus.tag = "InGameMenus";

            // LooseMenu: its "Show" animation ends with Poof (the two clouds burst).
            GameObject loose = Ui("LooseMenu", menus.transform, typeof(Canvas), typeof(Animator), typeof(AudioSource), typeof(LooseMenu));
            UiCanvas(loose, 10);
            Quiet(loose, Sound("poof", 0.6f));
            Animator la = loose.GetComponent<Animator>();
            // UnscaledTime keeps the menu animating while game time is stopped or slowed.
            la.updateMode = AnimatorUpdateMode.UnscaledTime;
            la.AddState(Clip("Show", 0.6f).Event("Poof"), "Show");
            LooseMenu lm = loose.GetComponent<LooseMenu>();
            lm.music = Sound("loose music", 4f);
            GameObject lh = Inactive(Ui("LooseHolder", loose.transform, typeof(Image)));
            Txt("LooseTitle", lh.transform, new Vector2(0f, 300f), "Out of balls", 60);
            Btn("TryAgain", lh.transform, new Vector2(-150f, -300f), lm, "TryAgain");
            Btn("MainMenu", lh.transform, new Vector2(150f, -300f), lm, "ToMainMenu");
            for (int i = 0; i < 2; i++)
            {
                GameObject poof = Ui(i == 0 ? "PoofLeft" : "PoofRight", lh.transform);
                poof.transform.localPosition = new Vector3(i == 0 ? -250f : 250f, 200f, 0f);
                Img("Cloud", poof.transform, Vector2.zero, "cloud");
                Particles(Go("PoofParticles", poof.transform, typeof(ParticleSystem)), 1f);
            }
            MakeBallShop(lh.transform, balls);

            // WonMenu: holder children 0-2 stars, 3 score, 4 new record, 5 coins, then its buttons.
            GameObject won = Ui("WonMenu", menus.transform, typeof(Canvas), typeof(WonMenu));
            UiCanvas(won, 10);
            WonMenu wm = won.GetComponent<WonMenu>();
            wm.music = Sound("victory music", 4f);
            GameObject wh = Inactive(Ui("WonHolder", won.transform, typeof(Image)));
            for (int i = 0; i < 3; i++)
                Img("Star" + (i + 1), wh.transform, new Vector2(-150f + 150f * i, 250f), "star");
            Txt("Score", wh.transform, new Vector2(0f, 100f), "", 48);
            Txt("NewRecord", wh.transform, new Vector2(0f, 30f), "", 40);
            Txt("WonCoins", wh.transform, new Vector2(0f, -40f), "", 40);
            Btn("NextLevel", wh.transform, new Vector2(0f, -180f), wm, "NextLvl");
            Btn("TryAgain", wh.transform, new Vector2(-200f, -300f), wm, "TryAgain");
            Btn("MainMenu", wh.transform, new Vector2(200f, -300f), wm, "ToMainMenu");

            // PauseMenu: scales its holder in and out by itself (unscaled time).
            GameObject pause = Ui("PauseMenu", menus.transform, typeof(Canvas), typeof(PauseMenu));
            UiCanvas(pause, 10);
            PauseMenu pm = pause.GetComponent<PauseMenu>();
            GameObject ph = Inactive(Ui("PauseHolder", pause.transform, typeof(Image)));
            // The holder starts at zero scale; PauseMenu scales it in.
            ph.transform.localScale = Vector3.zero;
            Txt("PauseTitle", ph.transform, new Vector2(0f, 200f), "Pause", 80);
            Btn("Unpause", ph.transform, new Vector2(0f, 0f), pm, "Unpause");
            Btn("PauseMainMenu", ph.transform, new Vector2(0f, -150f), pm, "ToMainMenu");
        }

        /// <summary>The ball shop on the loose menu: items (ball items, the free ball last) and the confirmation.</summary>
        static void MakeBallShop(Transform parent, Balls balls)
        {
            GameObject shopGo = Ui("BallShop", parent, typeof(BallShop));
            shopGo.transform.localPosition = new Vector3(0f, -50f, 0f);
            BallShop shop = shopGo.GetComponent<BallShop>();
            shop.prefFreeBall = balls.rubber;
            GameObject items = Ui("BallItems", shopGo.transform);
            // The free ball is the last item, after the bought balls.
            ShopBall("BuyBall", items.transform, new Vector2(-200f, 0f), balls.rubber, 50);
            ShopBall("BuyRockBall", items.transform, new Vector2(0f, 0f), balls.rock, 120);
            Btn("FreeBall", items.transform, new Vector2(200f, 0f), shop, "FreeBallBut");
            GameObject conf = Inactive(Ui("Confirmation", shopGo.transform, typeof(Image)));
            Ui("ConfirmItem", conf.transform).transform.localPosition = new Vector3(0f, 100f, 0f);
            Btn("Yes", conf.transform, new Vector2(-120f, -100f), shop, "Confirm");
            Btn("No", conf.transform, new Vector2(120f, -100f), shop, "Decline");
            shop.items = items.transform;
            shop.Confirmation = conf.transform;
        }

        static void ShopBall(string name, Transform items, Vector2 pos, GameObject ball, int price)
        {
            Button b = Button(name, items, null, null);
            b.transform.localPosition = pos;
            BallShopItem item = b.gameObject.AddComponent<BallShopItem>();
            b.onClick.AddPersistentListener(item, "Buy");
            Img("BallIcon", b.transform, new Vector2(0f, 30f), "shop " + ball.name.ToLowerInvariant());
            Txt(name + "Price", b.transform, new Vector2(0f, -40f), price.ToString(), 36);
            Img("CoinIcon", b.transform, new Vector2(50f, -40f), "coin");
            item.prefBall = ball;
            item.price = price;
            item.disableColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            item.textDisableColor = new Color(0.5f, 0.5f, 0.5f);
            item.textEnableColor = Color.white;
        }

        /// <summary>The side menu: a button that slides it out (slowing time), and the bonus shop's gun and ball items.</summary>
        static void MakeSideMenu(Level l, Balls balls)
        {
            GameObject side = Ui("SidePanel", null, typeof(Canvas), typeof(Animator), typeof(SideMenu), typeof(BonusShop));
            UiCanvas(side, 5);
            Animator a = side.GetComponent<Animator>();
            // The side menu slows time, so its animation runs on unscaled time.
            a.updateMode = AnimatorUpdateMode.UnscaledTime;
            a.AddState(Clip("SideShow", 0.3f), "Show", resetParameter: false)
             .AddState(Clip("SideHide", 0.3f).Event("Hidden"), "Show", whenTrue: false)
             .AddState(Clip("SideNotify", 0.5f), "Notify");
            SideMenu sm = side.GetComponent<SideMenu>();
            sm.firsShowTime = 10f;
            sm.deltaTime = 20f;
            sm.toHideTime = 5f;
            sm.player = l.player.GetComponent<PlayerController>();
            BonusShop shop = side.GetComponent<BonusShop>();
            // includeInactive is true so the gun is found even while its object is inactive.
            shop.gun = l.player.GetComponentInChildren<GunControl>(true);
            Btn("SideMenu", side.transform, new Vector2(-50f, 0f), sm, "ShowButton");
            GameObject items = Ui("BonusItems", side.transform);
            shop.itemsHolder = items;
            BonusShopItem("BuyGun", items.transform, new Vector2(100f, 100f), shop, BonusItem.ItemType.gun, null, 30);
            BonusShopItem("BuyPowerBall", items.transform, new Vector2(100f, -100f), shop, BonusItem.ItemType.ball, balls.shuriken, 40);
        }

        static void BonusShopItem(string name, Transform parent, Vector2 pos, BonusShop shop, BonusItem.ItemType type, GameObject prefab, int price)
        {
            Button b = Button(name, parent, null, null);
            b.transform.localPosition = pos;
            BonusItem item = b.gameObject.AddComponent<BonusItem>();
            b.onClick.AddPersistentListener(shop, "BuyItem", item);
            item.icon = Art("bonus shop " + type);
            item.prefab = prefab;
            item.price = price;
            item.itemType = type;
            item.image = Img("Icon", b.transform, new Vector2(0f, 20f), "bonus shop icon");
            item.text = Txt(name + "Price", b.transform, new Vector2(0f, -40f), "", 30);
            item.power = Ui("Power", b.transform, typeof(Slider)).GetComponent<Slider>();
            item.power.transform.localPosition = new Vector3(0f, -70f, 0f);
            item.power.interactable = false;
        }

        // ---------------------------------------------------------------- kinds 1 and 5

        /// <summary>Kind 1: rows of bricks, harder and denser as the seasons go on; armored bricks, a detonator,
        /// bricks holding bonuses, coins placed at random. Won when every breakable brick is smashed.</summary>
        static void BricksLevel(Level l)
        {
            // Kind 1 levels are 1, 6, ..., 56, so k runs 0..11. At k = 11 there are 4 + 11 / 3 = 7
            // rows.
            int k = (l.number - 1) / 5;                  // 0..11: which of the twelve brick levels
            int rows = 4 + k / 3;                        // 4..7
            Mat[] palette = k < 2 ? new[] { Mat.Sand, Mat.Wood, Mat.Wood, Mat.Rock }      // bottom row first
                          : k < 6 ? new[] { Mat.Sand, Mat.Wood, Mat.Ice, Mat.rubber, Mat.Rock }
                          : new[] { Mat.Wood, Mat.Ice, Mat.Rock, Mat.rubber, Mat.Iron, Mat.Rock };
            GameObject[,] grid = BrickRows(l, rows, 7, 4.3f, (r, c) =>
            {
                // The posts are in the top row at columns 1 and 5, from k = 4 on, which is level
                // 21.
                if (k >= 4 && r == rows - 1 && (c == 1 || c == 5))
                    return Mat.Steel;                    // unbreakable posts from the fifth brick level on
                // On odd k, odd columns are shifted one palette step, which gives a checker
                // pattern. For k = 1 in row 0, column 0 is Sand and column 1 is Wood; on even k
                // every column of a row uses the same material.
                return palette[(r + (c % 2) * (k % 2)) % palette.Length];
            });
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < 7; c++)
                    if (grid[r, c].GetComponent<BrickScript>().breakeble && (r * 7 + c + k) % (9 - Mathf.Min(k, 5)) == 0)
                        grid[r, c].GetComponent<BrickScript>().armored = true;
            // The detonator goes in the middle column (3 of 7), in row rows / 2 rounded down. That
            // is never a steel post, because posts are only in columns 1 and 5.
            Detonator(grid[rows / 2, 3]);
            BonusScript.BonusType[] kinds =
            {
                BonusScript.BonusType.Split, BonusScript.BonusType.RockBall, BonusScript.BonusType.PlatformScale,
                BonusScript.BonusType.RubberBall, BonusScript.BonusType.WoodBall, BonusScript.BonusType.SnowBall,
                BonusScript.BonusType.Coin,
            };
            int[,] spots = { { 0, 1 }, { 1, 5 }, { 0, 3 }, { 2, 0 }, { 1, 2 }, { 2, 6 } };
            // 3 + k / 4 gives 3..5 bonuses, which stays within the six entries of spots. Each spot
            // is (rows down from the top, column).
            for (int i = 0; i < 3 + k / 4; i++)
            {
                // The bonus list is rotated by k, so each brick level starts with a different
                // bonus type.
                BonusScript.BonusType t = kinds[(k + i) % kinds.Length];
                GameObject brick = grid[rows - 1 - spots[i, 0], spots[i, 1]];
                // A spot that falls on a steel post is skipped, so from k = 4 on the first spot,
                // (0,1), puts no bonus.
                if (brick.GetComponent<BrickScript>().breakeble)
                    Bonus(brick, BonusPrefab(t, t == BonusScript.BonusType.Coin ? 5 : 0));
            }
            // Coins per level grow from 2 at k = 0 to 5 at k = 11.
            MakeCoinPlacer(l, 2 + k / 3);
        }

        /// <summary>Kind 5: survive; smashed bricks come back after a while. Stars by the time survived.</summary>
        static void InfinityLevel(Level l)
        {
            int k = (l.number - 1) / 5;
            Mat[] palette = { Mat.Wood, Mat.Sand, Mat.Rock, Mat.Wood, Mat.Ice };
            // (r + c + k) gives diagonal stripes that shift by one material each infinity level.
            GameObject[,] grid = BrickRows(l, 5, 7, 4.3f, (r, c) => palette[(r + c + k) % palette.Length]);
            foreach (GameObject b in grid)
            {
                BrickScript bs = b.GetComponent<BrickScript>();
                bs.infinityBrick = true;
                // Kind 5 levels are 5, 10, ..., 60, so k runs 0..11 and the respawn time shrinks
                // from 20 to 14.5, plus up to 4 random.
                bs.respawnTime = 20f - k * 0.5f;
                bs.respawnRndTime = 4f;
            }
            Detonator(grid[2, 3]);
            Bonus(grid[4, 1], BonusPrefab(BonusScript.BonusType.Split));
            Bonus(grid[3, 5], BonusPrefab(BonusScript.BonusType.RockBall));
            Bonus(grid[2, 0], BonusPrefab(BonusScript.BonusType.PlatformScale));
            MakeCoinPlacer(l, 3);
        }

        /// <summary>rows x cols bricks, the top row at y = top, centred; grid[0, c] is the lowest row.</summary>
        public static GameObject[,] BrickRows(Level l, int rows, int cols, float top, Func<int, int, Mat> material)
        {
            var grid = new GameObject[rows, cols];
            // The row pitch is the brick size plus a 0.04 gap, so 0.80 across and 0.40 down.
            // BrickPlacer.gridSize and GameControl.brickMoveDelta use the same pitch, so a brick
            // moved down one step lands on the next grid row.
            float dx = BrickWidth + 0.04f, dy = BrickHeight + 0.04f;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    Mat m = material(r, c);
                    // The float division centres both odd and even column counts. With 7 columns,
                    // c = 0 lands at x = -3 * 0.8 = -2.4 and c = 6 at 2.4; the outer brick edges
                    // at ±2.78 stay inside the walls' inner faces at ±3. With 7 rows and top 4.3,
                    // the lowest row sits at y = 4.3 - 6 * 0.4 = 1.9.
                    grid[r, c] = Brick(l, new Vector2((c - (cols - 1) / 2f) * dx, top - (rows - 1 - r) * dy), m, HealthOf(m));
                }
            return grid;
        }

        /// <summary>A CoinPlacer: puts coin bonuses into random breakable bricks without a bonus.</summary>
        public static CoinPlacer MakeCoinPlacer(Level l, int coins)
        {
            CoinPlacer cp = Go("CoinPlacer", null, typeof(CoinPlacer)).GetComponent<CoinPlacer>();
            cp.prefCoinBonus = BonusPrefab(BonusScript.BonusType.Coin, 1);
            cp.posOffset = Vector3.zero;
            cp.coinsOnLvl = coins;
            cp.minCoinCost = 1;
            // The highest coin value grows from 3 at level 1 to 8 at level 60; the lowest stays 1.
            cp.maxCoinCost = 3 + (l.number - 1) / 10;
            return cp;
        }
    }
}
