using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using OBTANOR.XNA.Menu;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Screen;


namespace MiniGolf
{
    /// <summary>
    /// Das Optionsmenü ist ein vom eigentlichen Spielhauptmenü unabhängiges Menü.
    /// Hier kann das Spielen die Audiolautstärken, die Bildschirmhelligkeit sowie die
    /// Vibration einstellen.
    /// </summary>
    internal class OptionsMenu : Menu
    {
        #region Klassenkonstanten

        // Die Namen der von diesem Menü benötigten Grafiken der einzelnen Menüpunkte
        protected const string BRIGHTNESS_SLIDER_TEXTURE_NAME = "brightness_slider";
        protected const string BRIGHTNESS_SLIDER_FOCUSED_TEXTURE_NAME = "focused_brightness_slider";

        protected const string EFFECT_SLIDER_TEXTURE_NAME = "effect_slider";
        protected const string EFFECT_SLIDER_FOCUSED_TEXTURE_NAME = "focused_effect_slider";
     
        protected const string MUSIC_SLIDER_TEXTURE_NAME = "music_slider";
        protected const string MUSIC_SLIDER_FOCUSED_TEXTURE_NAME = "focused_music_slider";
     
        protected const string VIBRATION_SLIDER_TEXTURE_NAME = "vibration_slider";
        protected const string VIBRATION_SLIDER_FOCUSED_TEXTURE_NAME = "focused_vibration_slider";

        protected const string SLIDER_CURSOR_TEXTURE_NAME = "cursor_slider";
        protected const string SLIDER_CURSOR_FOCUSED_TEXTURE_NAME = "focused_cursor_slider";
     
        protected readonly Color MENU_ITEM_COLOR = Color.White;
        protected readonly Color FOCUSED_MENU_ITEM_COLOR = Color.White;

        /// <summary>
        /// All four slider bars share the same x position, width and height and differ only in y,
        /// so they form one aligned column.
        /// </summary>
        protected readonly Rectangle MUSIC_VOLUME_SLIDER_RECT = new Rectangle(377,172,650,55);
        protected readonly Rectangle MUSIC_VOLUME_SLIDER_CURSOR_RECT = new Rectangle(656,180,360,40);

        protected readonly Rectangle EFFECT_VOLUME_SLIDER_RECT = new Rectangle(377,248,650,55);
        protected readonly Rectangle EFFECT_VOLUME_SLIDER_CURSOR_RECT = new Rectangle(656,256,360,40);

        protected readonly Rectangle BRIGHTNESS_SLIDER_RECT = new Rectangle(377,356,650,55);
        protected readonly Rectangle BRIGHTNESS_SLIDER_CURSOR_RECT = new Rectangle(662,380,352,40);

        protected readonly Rectangle VIBRATION_ENABLE_SLIDER_RECT = new Rectangle(377,513,650,55);
        /// <summary>
        /// The cursor for the vibration switch is narrower than the volume cursors and starts
        /// further right.
        /// </summary>
        protected readonly Rectangle VIBRATION_ENABLE_SLIDER_CURSOR_RECT = new Rectangle(707,532,109,40);
        #endregion

        #region Klassenmembervariablen
        /// <summary> Der AudioManager </summary>
        protected AudioManager m_audioManager;
 
        /// <summary> Der AudioCue, welcher abgespielt wird, wenn ein anderer Menüpunkt ausgewählt
        /// wird
        /// </summary>
        protected AudioEffect m_menuItemAudioEffect;
        /// <summary> Der AudioCue, welcher beim Drücken des A-Buttons auf einem Menüpunkt als
        /// Bestätigung abgespielt wird
        /// </summary>
        protected AudioEffect m_selectAudioEffect;

        /// <summary> Das Rechteck, in welches gezeichnet wird </summary>
        protected Rectangle m_drawRectangle;

        /// <summary> Ein Objekt vom Typ <see cref="MiniGolfSavedGameOptionsData"/>, welches zum Auslesen
        /// und Abspeichern der im Optionsmenü eingestellten Optionen über das Menü hinaus dient
        /// </summary>
        protected MiniGolfSavedGameOptionsData m_savedGameOptionsData;

        /// <summary> Das Slider-Element, mit welchem die Lautstärke der Menü- und Ingameeffekte
        /// eingestellt wird
        /// </summary>
        private Slider m_effectVolumeSlider;
        /// <summary> Das Slider-Element, mit welchem die Lautstärke der Musik eingestellt wird </summary>
        private Slider m_musicVolumeSlider;
        /// <summary> Das Slider-Element, mit welchem die Bildschirmhelligkeit eingestellt wird </summary>
        private Slider m_brightnessSlider;
        /// <summary> Das Slider-Element, mit welchem die Vibration ein- und ausgeschaltet wird
        /// </summary>
        private Slider m_vibrationEnableSlider;

        #region Events
        /// <summary>
        /// These events are raised only for brightness and vibration. Volume changes are applied
        /// directly to the AudioManager instead.
        /// </summary>
        public event MiniGolfOptionsMenuScreen.BrightnessChangedEventHandler BrightnessChanged;
        public event MiniGolfOptionsMenuScreen.VibrationChangedEventHandler VibrationChanged;
        #endregion

        #region Zugriffsmethoden
        public MiniGolfSavedGameOptionsData SavedGameOptionsData
        {
            get { return m_savedGameOptionsData; }
            set { m_savedGameOptionsData = value;
                    // Assigning new options data moves all four sliders at once. This relies on
                    // InitWidgetContainer having created them first, because SetOptions
                    // dereferences every slider.
                    SetOptions();
            }
        }

        #endregion
        #endregion
        #region Konstruktor
        /// <summary> Der Konstruktor des OptionsMenu-Objekts </summary>
        /// <param name="content_manager"> Der Contentmanager </param>
        /// <param name="graphics"> Das GraphicsDeviceManager-Objekt </param>
        /// <param name="audio_manager"> Der AudioManager </param>
        /// <param name="draw_rectangle"> Das Rechteck, in welches gezeichnet wird </param>
        public OptionsMenu(ContentManager content_manager, GraphicsDeviceManager graphics, AudioManager audio_manager, Rectangle draw_rectangle)
            : base(content_manager, graphics)
        {
            // Both sound effects are shared by all four sliders, so all sliders give the same
            // scroll and select sounds.
            m_menuItemAudioEffect = new AudioEffect(audio_manager, "Menu_Scroll");
            m_selectAudioEffect = new AudioEffect(audio_manager, "Slider_Select");

            m_drawRectangle = draw_rectangle;

            m_audioManager = audio_manager;
        }
        #endregion

        #region überschriebene Methoden
        protected override void InitWidgetContainer()
        {
            // Die Liste an Menüpunkten
            List<Widget> widget_list = new List<Widget>();

            // Der Slider für die Musik-Lautstärke
            m_musicVolumeSlider = new Slider(m_content_manager, MUSIC_SLIDER_TEXTURE_NAME,
                                                MUSIC_SLIDER_FOCUSED_TEXTURE_NAME,
                                                SLIDER_CURSOR_TEXTURE_NAME,
                                                SLIDER_CURSOR_FOCUSED_TEXTURE_NAME,
                                                MUSIC_VOLUME_SLIDER_RECT,
                                                MUSIC_VOLUME_SLIDER_CURSOR_RECT,
                                                m_menuItemAudioEffect,
                                                m_selectAudioEffect);
            // Volume runs from 0 to 1, the same value that is passed directly to the audio
            // category's SetVolume.
            m_musicVolumeSlider.MinValue = 0.0f;
            m_musicVolumeSlider.MaxValue = 1.0f;
            m_musicVolumeSlider.NumSteps = 10;
            m_musicVolumeSlider.ValueChanged += new Slider.ValueChangedEventHandler(music_volume_slider_ValueChanged);
            widget_list.Add(m_musicVolumeSlider);

            // Der Slider für die Effekt-Lautsärke
            m_effectVolumeSlider = new Slider(m_content_manager, EFFECT_SLIDER_TEXTURE_NAME,
                                                EFFECT_SLIDER_FOCUSED_TEXTURE_NAME,
                                                SLIDER_CURSOR_TEXTURE_NAME,
                                                SLIDER_CURSOR_FOCUSED_TEXTURE_NAME,
                                                EFFECT_VOLUME_SLIDER_RECT,
                                                EFFECT_VOLUME_SLIDER_CURSOR_RECT,
                                                m_menuItemAudioEffect,
                                                m_selectAudioEffect);
            m_effectVolumeSlider.MinValue = 0.0f;
            m_effectVolumeSlider.MaxValue = 1.0f;
            m_effectVolumeSlider.NumSteps = 10;
            m_effectVolumeSlider.ValueChanged += new Slider.ValueChangedEventHandler(effect_volume_slider_ValueChanged);
            widget_list.Add(m_effectVolumeSlider);

            // Der Slider für die Bildschirmhelligkeit
            m_brightnessSlider = new Slider(m_content_manager, BRIGHTNESS_SLIDER_TEXTURE_NAME,
                                                BRIGHTNESS_SLIDER_FOCUSED_TEXTURE_NAME,
                                                SLIDER_CURSOR_TEXTURE_NAME,
                                                SLIDER_CURSOR_FOCUSED_TEXTURE_NAME,
                                                BRIGHTNESS_SLIDER_RECT,
                                                BRIGHTNESS_SLIDER_CURSOR_RECT,
                                                m_menuItemAudioEffect,
                                                m_selectAudioEffect);
            // Brightness is an offset centred on zero. With 10 steps across -0.3..0.3, each step
            // would be 0.06 if NumSteps counts intervals.
            m_brightnessSlider.MinValue = -0.3f;
            m_brightnessSlider.MaxValue = 0.3f;
            m_brightnessSlider.NumSteps = 10;
            m_brightnessSlider.ValueChanged += new Slider.ValueChangedEventHandler(m_brightness_slider_ValueChanged);
            widget_list.Add(m_brightnessSlider);

            // Der Slider für das Verwenden der Vibration
            m_vibrationEnableSlider = new Slider(m_content_manager, VIBRATION_SLIDER_TEXTURE_NAME,
                                                    VIBRATION_SLIDER_FOCUSED_TEXTURE_NAME,
                                                    SLIDER_CURSOR_TEXTURE_NAME,
                                                    SLIDER_CURSOR_FOCUSED_TEXTURE_NAME,
                                                    VIBRATION_ENABLE_SLIDER_RECT,
                                                    VIBRATION_ENABLE_SLIDER_CURSOR_RECT,
                                                    m_menuItemAudioEffect,
                                                    m_selectAudioEffect);
            m_vibrationEnableSlider.MinValue = 0.0f;
            m_vibrationEnableSlider.MaxValue = 1.0f;
            // Two steps make this slider an on/off switch rather than a continuous value.
            m_vibrationEnableSlider.NumSteps = 2;
            m_vibrationEnableSlider.ValueChanged += new Slider.ValueChangedEventHandler(m_vibrationEnableSlider_ValueChanged);
            widget_list.Add(m_vibrationEnableSlider);

            // Der WidgetContainer
            m_widget_container = new WidgetContainer(m_content_manager, widget_list);
            // Zunächst die Widgets mit den in der SavedGameOptionsData-Datei gespeicherten
            // Werten initialisieren
            SetOptions();
            // Das erste Element im WidgetContainer auswählen
            m_widget_container.InitActiveWidgetIndex = 0;
            // Dem Spieler dieses Menüs erlauben diesen WidgetContainer zu bedienen
            m_widget_container.PlayerIndex = this.PlayerIndex;
        }
        #endregion


        #region Ereignisbehandlungsmethoden

        /// <summary> Wird ausgelöst, sobald der Vibrationsstatus sich ändert </summary>
        void m_vibrationEnableSlider_ValueChanged(object sender, EventArgs e)
        {
            // The state is stored and announced in one place, so a subclass that overrides
            // OnVibrationChanged also takes over the storing.
            OnVibrationChanged();
        }

        /// <summary> Wird ausgelöst, sobald der Bildschirmhelligkeitsslider verändert wird </summary>
        void m_brightness_slider_ValueChanged(object sender, EventArgs e)
        {
            // The stored brightness is updated inside OnBrightnessChanged, so an override that
            // skips the base call leaves the options data unchanged.
            OnBrightnessChanged();
        }

        /// <summary> Wird ausgelöst, sobald der Musiklautstärkeslider verändert wird </summary>
        void music_volume_slider_ValueChanged(object sender, EventArgs e)
        {
            Slider music_slider = (Slider)sender;
            // Die geänderte Lautstärke in den Optionsdaten speichern
            m_savedGameOptionsData.music_volume_001 = (int)(music_slider.Value * 1000);

            // Die neue Lautstärke im AudioManager setzen
            m_audioManager.MusicCategory.SetVolume( music_slider.Value);
        }
        /// <summary> Wird ausgelöst, sobald der Effektlautstärkeslider verändert wird </summary>
        void effect_volume_slider_ValueChanged(object sender, EventArgs e)
        {
            Slider effect_slider = (Slider)sender;
            // Die geänderte Lautstärke in den Optionsdaten speichern
            m_savedGameOptionsData.effect_volume_001 = (int)(effect_slider.Value * 1000);
            // Die neue Lautstärke im AudioManager setzen
            m_audioManager.EffectCategory.SetVolume(effect_slider.Value);
        }
        #endregion Ereignisbehandlungsmethoden

        #region Hilfsmethoden

        /// <summary> Setzt die Slider auf die in den Optionsdaten gespeicherten Werte </summary>
        private void SetOptions()
        {
            // Saved values are integers in thousandths, so 750 becomes 0.75f here; the handlers
            // multiply by 1000 again to store them.
            m_musicVolumeSlider.Value = m_savedGameOptionsData.music_volume_001 * 0.001f;
            m_effectVolumeSlider.Value = m_savedGameOptionsData.effect_volume_001 * 0.001f;
            m_brightnessSlider.Value = m_savedGameOptionsData.brightness_001 * 0.001f;
            // Vibration is restored through the step index, not through Value, so use_vibration
            // must be a valid step of the two-step slider. OnVibrationChanged treats any step
            // other than 0 as on.
            m_vibrationEnableSlider.ActStep = m_savedGameOptionsData.use_vibration;
        }

        #endregion Hilfsmethoden

        #region Eventauslösende inoffizielle Ereignisbehandlungsmethoden

        /// <summary> Wird inoffiziell nach der Ereignisbehandlungsmethode ausgelöst </summary>
        protected virtual void OnBrightnessChanged()
        {
            // Werte auslesen
            float brightness = m_brightnessSlider.Value;
            // Brightness is stored in thousandths as well, so -0.3f becomes -300 and 0.3f becomes
            // 300. The (int) cast truncates toward zero.
            m_savedGameOptionsData.brightness_001 = (int)(brightness*1000);
            // Möglicher externer Handler vorhanden?
            if (BrightnessChanged != null)
            {
                // Handler aufrufen
                BrightnessChanged(this, new MiniGolfOptionsMenuScreen.BrightnessChangedEventArgs(brightness));
            }
        }

        /// <summary> Wird inoffiziell nach der Ereignisbehandlungsmethode ausgelöst </summary>
        protected virtual void OnVibrationChanged()
        {
            // This reads the step, not the float Value, so the on/off decision does not depend on
            // how the slider maps its steps onto 0..1.
            bool use_vibration = (m_vibrationEnableSlider.ActStep != 0);
            // The step index is written back unchanged, which keeps the round trip with SetOptions
            // exact.
            m_savedGameOptionsData.use_vibration = m_vibrationEnableSlider.ActStep;
            // Möglicher externer Handler vorhanden?
            if (VibrationChanged != null)
            {
                // Handler aufrufen
                VibrationChanged(this, new MiniGolfOptionsMenuScreen.VibrationChangedEventArgs(use_vibration));
            }
        }
        #endregion Eventauslösende inoffizielle Ereignisbehandlungsmethoden
    }
}
