// XactWriter: stands in for Microsoft's XACT authoring tool, which does not run on Linux.
//
// It writes the three files the game loads through MonoGame's XACT classes
// (Content/Audio/MiniGolf.xgs, .xwb and .xsb, see OBTANORXNA src/Audio/AudioManager.cs and
// MiniGolfGame.cs) with one placeholder tone per cue: 16-bit PCM mono 22050 Hz, a pitch of its
// own per cue, so that a recording shows which cue played ("--list" prints cue, category, Hz).
// The layouts follow what MonoGame.Framework's readers read (AudioEngine.cs, WaveBank.cs,
// SoundBank.cs, XactSound.cs, XactClip.cs, AudioCategory.cs, RpcVariable.cs); fields MonoGame
// skips are written as 0, or 0xFFFFFFFF for absent tables. MonoGame checks no CRC or timestamp.
//
// Usage: dotnet XactWriter.dll <output folder> [--list]
// MiniGolf.csproj runs it after its build with "$(OutDir)Content/Audio/" (target WriteXactAudio).
using System;
using System.IO;
using System.Text;

static class Program
{
    // ---- The cue list: every cue name the game plays. -------------------------------------------
    // Music cues: category Music, looping (complex cue -> complex sound -> one PlayWave event with
    // loop count 255). Played by AudioManager.PlayMusic from:
    static readonly string[] MusicCues =
    {
        "Music_Title",        // SplashScreen, ShowInfoScreen and the menu screens' m_music_cue_name
        "Music_Credits",      // CreditsScreen
        "Music_Default",      // MiniGolfLevel MUSIC_CUE_NAME, played by Level (stage musicCueName in game_defs.xml is empty)
        "Music_Camera_Tour",  // MiniGolfLevel MUSIC_CAMERA_TOUR_NAME, played by Level during the tour
        "Music_Win",          // MiniGolfLevel, hole completed
    };

    // Effect cues: category Effect, one-shot (simple cue -> simple sound). Played through
    // AudioEffect / BounceRollingSphere (AddEvent, some with Cue.Apply3D) by:
    static readonly string[] EffectCues =
    {
        "Button_Accept",      // Button of the menu screens
        "Button_Back",        // Button of the menu screens, ShowInfoScreen
        "Button_Quit",        // Button of the menu screens, ShowInfoScreen
        "Button_Delete",      // MiniGolfGameSelectScreen
        "Menu_Scroll",        // MainMenu, OptionsMenu, GameSelectMenu, ThemeSelectMenu, GamePausedMenu
        "Menu_Accept",        // the same menus (created, never played)
        "Slider_Select",      // OptionsMenu, MiniGolfStageSelectScreen
        "Bumper",             // MiniGolfScoreResumeScreen tick; game_defs.xml collisionAudioEffectCueName
        "shoot",              // MiniGolfLevel SHOOTER_AUDIO_EFFECT
        "Target_Effect",      // MiniGolfLevel TARGET_CUE_NAME
        "OutOfWorld_Effect",  // MiniGolfLevel OUT_OF_WORLD_CUE_NAME
        "Bonus",              // BonusModel COLLISION_CUE_NAME (default, overridden below)
        "Bonus_Score",        // ScoreBonusModel
        "Bonus_Time",         // TimeBonusModel
        "Drop",               // BounceRollingSphere / AudioEffect in EarthTerrainModelData, SandTerrainModelData
        "Sand_Drop",          // the same two
        "Fountain_Effect",    // FountainModel, FarmBackgroundModel
        "Fire_Effect",        // FlameModel, LampFlameModel
        "Ocean_Effect",       // IslandBackgroundModel
        "Vulcan_Effect",      // IslandBackgroundModel
    };

    const string BankName = "MiniGolf";  // the .xsb finds the wave bank by this name
    const int Rate = 22050;
    const byte ZeroDb = 0xb4;            // XACT volume byte for 0 dB
    const uint None = 0xFFFFFFFF;        // offset of a table that is not there

    // Categories: index 0 is the root. MusicCategory / EffectCategory are read by name.
    static readonly string[] Categories = { "Global", "Default", "Music", "Effect" };
    const ushort MusicCategory = 2, EffectCategory = 3;

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: XactWriter <output folder> [--list]");
            return 1;
        }

        // Track i of the wave bank: the effects first, then the music.
        int count = EffectCues.Length + MusicCues.Length;
        var waves = new byte[count][];
        var hz = new double[count];
        for (int i = 0; i < EffectCues.Length; i++)
        {
            hz[i] = Math.Round(440.0 * Math.Pow(2, i / 12.0));        // a semitone apart from 440 Hz
            waves[i] = Tone(hz[i], 0.15, 0.5, true);
        }
        for (int i = 0; i < MusicCues.Length; i++)
        {
            int t = EffectCues.Length + i;
            hz[t] = Math.Round(196.0 * Math.Pow(2, 2 * i / 12.0));    // whole tones up from 196 Hz
            waves[t] = Tone(hz[t], 2.0, 0.15, false);                 // whole cycles: loops cleanly
        }

        string dir = args[0];
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "MiniGolf.xgs"), Xgs());
        File.WriteAllBytes(Path.Combine(dir, "MiniGolf.xwb"), Xwb(waves));
        File.WriteAllBytes(Path.Combine(dir, "MiniGolf.xsb"), Xsb());

        if (Array.IndexOf(args, "--list") >= 0)
            for (int i = 0; i < count; i++)
                Console.WriteLine("{0,-18} {1,-6} {2} Hz", CueName(i), i < EffectCues.Length ? "Effect" : "Music", hz[i]);
        return 0;
    }

    static string CueName(int track) =>
        track < EffectCues.Length ? EffectCues[track] : MusicCues[track - EffectCues.Length];

    static byte[] Tone(double freq, double seconds, double amplitude, bool fadeEnds)
    {
        int n = (int)Math.Round(seconds * Rate), fade = Rate / 200;  // 5 ms ramps against clicks
        var data = new byte[n * 2];
        for (int i = 0; i < n; i++)
        {
            double env = fadeEnds ? Math.Min(1.0, Math.Min(i, n - 1 - i) / (double)fade) : 1.0;
            short s = (short)Math.Round(amplitude * env * 32767 * Math.Sin(2 * Math.PI * freq * i / Rate));
            data[2 * i] = (byte)s;
            data[2 * i + 1] = (byte)(s >> 8);
        }
        return data;
    }

    static void Ascii(BinaryWriter w, string s) => w.Write(Encoding.ASCII.GetBytes(s));
    static void Name64(BinaryWriter w, string s) { var b = new byte[64]; Encoding.ASCII.GetBytes(s, 0, s.Length, b, 0); w.Write(b); }
    static void CString(BinaryWriter w, string s) { Ascii(w, s); w.Write((byte)0); }
    static void At(BinaryWriter w, long expected, string what)
    {
        if (w.BaseStream.Position != expected) throw new InvalidOperationException("layout error at " + what);
    }

    // ---- Global settings (.xgs): categories and variables. --------------------------------------
    static byte[] Xgs()
    {
        // Cue-instance variables (flag 0x04) that Cue.Apply3D looks up by name and would fail
        // without; flags: 0x01 public, 0x04 per cue instance, 0x08 reserved. No RPC curves, so
        // they change nothing audible.
        var vars = new (string name, byte flags, float init, float min, float max)[]
        {
            ("Distance", 0x0D, 0f, 0f, float.MaxValue),
            ("OrientationAngle", 0x0D, 0f, 0f, 180f),
            ("DopplerPitchScalar", 0x0D, 1f, 0f, 4f),
            ("SpeedOfSound", 0x09, 343.5f, 0f, 1000000f),   // global
        };
        const int header = 77, catSize = 10, varSize = 13;
        uint catsOff = header, varsOff = catsOff + (uint)(Categories.Length * catSize);
        uint catNamesOff = varsOff + (uint)(vars.Length * varSize);
        uint varNamesOff = catNamesOff;
        foreach (var c in Categories) varNamesOff += (uint)c.Length + 1;

        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        Ascii(w, "XGSF");
        w.Write((ushort)46);                   // tool version
        w.Write((ushort)42);                   // format version MonoGame expects
        w.Write((ushort)0);                    // crc (not checked)
        w.Write(0u); w.Write(0u);              // last modified (not read)
        w.Write((byte)1);                      // platform (not read)
        w.Write((ushort)Categories.Length);
        w.Write((ushort)vars.Length);
        w.Write((ushort)0x16); w.Write((ushort)0x16);   // unknown
        w.Write((ushort)0);                    // RPC curves
        w.Write((ushort)0);                    // DSP presets
        w.Write((ushort)0);                    // DSP parameters
        w.Write(catsOff); w.Write(varsOff);
        w.Write(None); w.Write(None);          // unknown, category name index
        w.Write(None); w.Write(None);          // unknown, variable name index
        w.Write(catNamesOff); w.Write(varNamesOff);
        w.Write(None); w.Write(None); w.Write(None);    // RPC, DSP presets, DSP parameters

        At(w, catsOff, "categories");
        for (int i = 0; i < Categories.Length; i++)
        {
            w.Write((byte)0xff);                           // max instances: no limit
            w.Write((ushort)0); w.Write((ushort)0);        // fade in / out, ms
            w.Write((byte)0);                              // crossfade type, instance behaviour
            w.Write((ushort)(i == 0 ? 0xffff : 0));        // parent: Global
            w.Write(ZeroDb);                               // volume
            w.Write((byte)(i == MusicCategory ? 0x3 : 0x2)); // 0x2 public, 0x1 background music
        }
        At(w, varsOff, "variables");
        foreach (var v in vars)
        {
            w.Write(v.flags); w.Write(v.init); w.Write(v.min); w.Write(v.max);
        }
        At(w, catNamesOff, "category names");
        foreach (var c in Categories) CString(w, c);
        At(w, varNamesOff, "variable names");
        foreach (var v in vars) CString(w, v.name);
        return ms.ToArray();
    }

    // ---- Wave bank (.xwb): in-memory bank, PCM entries. -----------------------------------------
    static byte[] Xwb(byte[][] waves)
    {
        const int header = 52, bankDataSize = 96, entrySize = 24, align = 4;
        int metaOff = header + bankDataSize, dataOff = metaOff + waves.Length * entrySize;
        var offsets = new int[waves.Length];
        int dataLen = 0;
        for (int i = 0; i < waves.Length; i++)
        {
            offsets[i] = dataLen;
            dataLen += (waves[i].Length + align - 1) / align * align;
        }

        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        Ascii(w, "WBND");
        w.Write(46);                            // version (>= 42: a header version follows)
        w.Write(44);                            // header version
        w.Write(header); w.Write(bankDataSize);  // segment 0: bank data
        w.Write(metaOff); w.Write(waves.Length * entrySize);   // 1: entry metadata
        w.Write(0); w.Write(0);                 // 2: seek tables
        w.Write(0); w.Write(0);                 // 3: entry names
        w.Write(dataOff); w.Write(dataLen);     // 4: wave data

        At(w, header, "bank data");
        w.Write(0);                             // flags: in-memory, not compact, no names
        w.Write(waves.Length);
        Name64(w, BankName);
        w.Write(entrySize);
        w.Write(0);                             // entry name size
        w.Write(align);
        w.Write(0);                             // compact format
        w.Write(0L);                            // build time

        At(w, metaOff, "entries");
        const uint format = 0u                  // codec 0: PCM
            | 1u << 2                           // channels
            | (uint)Rate << 5                   // samples per second
            | 2u << 23                          // block align: 16-bit mono
            | 1u << 31;                         // 16 bits per sample
        for (int i = 0; i < waves.Length; i++)
        {
            w.Write((uint)(waves[i].Length / 2) << 4);  // duration in samples << 4, flags 0
            w.Write(format);
            w.Write(offsets[i]);                // from the start of the wave data
            w.Write(waves[i].Length);
            w.Write(0); w.Write(0);             // loop region: none
        }

        At(w, dataOff, "wave data");
        for (int i = 0; i < waves.Length; i++)
        {
            w.Write(waves[i]);
            while (ms.Position < dataOff + (i + 1 < waves.Length ? offsets[i + 1] : dataLen)) w.Write((byte)0);
        }
        return ms.ToArray();
    }

    // ---- Sound bank (.xsb): simple cues (effects) first, then complex cues (music). -------------
    static byte[] Xsb()
    {
        int ne = EffectCues.Length, nm = MusicCues.Length;
        var names = new MemoryStream();
        foreach (var c in EffectCues) { names.Write(Encoding.ASCII.GetBytes(c)); names.WriteByte(0); }
        foreach (var c in MusicCues) { names.Write(Encoding.ASCII.GetBytes(c)); names.WriteByte(0); }

        const int header = 74, simpleCueSize = 5, complexCueSize = 15;
        const int simpleSoundSize = 12, complexSoundSize = 19, eventListSize = 17;
        uint bankNameOff = header, waveBankNamesOff = bankNameOff + 64;
        uint simpleOff = waveBankNamesOff + 64;
        uint complexOff = simpleOff + (uint)(ne * simpleCueSize);
        uint namesOff = complexOff + (uint)(nm * complexCueSize);
        uint soundsOff = namesOff + (uint)names.Length;
        uint complexSoundsOff = soundsOff + (uint)(ne * simpleSoundSize);
        uint eventsOff = complexSoundsOff + (uint)(nm * complexSoundSize);

        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        Ascii(w, "SDBK");
        w.Write((ushort)46);                    // tool version
        w.Write((ushort)43);                    // format version MonoGame expects
        w.Write((ushort)0);                     // crc (not checked)
        w.Write(0u); w.Write(0u);               // last modified (not read)
        w.Write((byte)1);                       // platform (not read)
        w.Write((ushort)ne);                    // simple cues
        w.Write((ushort)nm);                    // complex cues
        w.Write((ushort)0);                     // unknown
        w.Write((ushort)(ne + nm));             // total cues
        w.Write((byte)1);                       // wave banks
        w.Write((ushort)(ne + nm));             // sounds
        w.Write((ushort)names.Length);          // cue name table length
        w.Write((ushort)0);                     // unknown
        w.Write(simpleOff); w.Write(complexOff); w.Write(namesOff);
        w.Write(None);                          // unknown
        w.Write(None);                          // variation tables
        w.Write(None);                          // unknown
        w.Write(waveBankNamesOff);
        w.Write(None); w.Write(None);           // cue name hash table, hash values
        w.Write(soundsOff);

        At(w, bankNameOff, "bank name");
        Name64(w, BankName);
        At(w, waveBankNamesOff, "wave bank names");
        Name64(w, BankName);

        At(w, simpleOff, "simple cues");
        for (int i = 0; i < ne; i++)
        {
            w.Write((byte)0);                                       // flags
            w.Write(soundsOff + (uint)(i * simpleSoundSize));       // its sound
        }
        At(w, complexOff, "complex cues");
        for (int i = 0; i < nm; i++)
        {
            w.Write((byte)0x04);                                    // one sound, no variation table
            w.Write(complexSoundsOff + (uint)(i * complexSoundSize));
            w.Write(None);                                          // unknown
            w.Write((byte)0xff);                                    // instance limit: none
            w.Write((ushort)0); w.Write((ushort)0);                 // fade in / out
            w.Write((byte)0);                                       // instance flags
        }
        At(w, namesOff, "cue names");
        w.Write(names.ToArray());

        At(w, soundsOff, "simple sounds");
        for (int i = 0; i < ne; i++)
        {
            SoundHeader(w, 0x00, EffectCategory);                   // simple, no RPC, no DSP
            w.Write((ushort)i);                                     // track
            w.Write((byte)0);                                       // wave bank
        }
        At(w, complexSoundsOff, "complex sounds");
        for (int i = 0; i < nm; i++)
        {
            SoundHeader(w, 0x01, MusicCategory);                    // complex, no RPC, no DSP
            w.Write((byte)1);                                       // clips
            w.Write(ZeroDb);                                        // clip volume
            w.Write(eventsOff + (uint)(i * eventListSize));         // its event list
            w.Write((ushort)0);                                     // filter: off
            w.Write((ushort)0);                                     // filter frequency
        }
        At(w, eventsOff, "clip events");
        for (int i = 0; i < nm; i++)
        {
            w.Write((byte)1);                                       // events
            w.Write(1u);                                            // event 1: PlayWave, at time 0
            w.Write((ushort)0);                                     // random offset
            w.Write((byte)0);                                       // unknown
            w.Write((byte)0);                                       // event flags
            w.Write((ushort)(ne + i));                              // track
            w.Write((byte)0);                                       // wave bank
            w.Write((byte)255);                                     // loop count: forever
            w.Write((ushort)0); w.Write((ushort)0);                 // pan angle, pan arc
        }
        return ms.ToArray();
    }

    static void SoundHeader(BinaryWriter w, byte flags, ushort category)
    {
        w.Write(flags);
        w.Write(category);
        w.Write(ZeroDb);                        // volume
        w.Write((short)0);                      // pitch
        w.Write((byte)0);                       // priority
        w.Write((ushort)0);                     // filter
    }
}
