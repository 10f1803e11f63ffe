/*
 * Checks how KeyButtonMappingInstance2 holds one binding. A binding can be keyboard keys, which
 * round-trip through a comma-separated virtual-key string. It can also be a joystick button or hat
 * event, whose second button, modifier flags, copying and clearing follow fixed rules. Each test
 * builds fresh instances and reads them back through the getters and the human-readable string.
 */
namespace MVAMS.Tests
{
    using System;
    using System.Windows.Input;
    using AMS;
    using Xunit;

    public class KeyButtonMappingInstance2Tests
    {
        /// <summary>
        /// Two distinct devices, so a test can show that an event from another device replaces the
        /// stored one.
        /// </summary>
        private static readonly Guid Stick = Guid.NewGuid();
        private static readonly Guid Throttle = Guid.NewGuid();

        [Fact]
        public void KeyCombinationSurvivesTheIniStringAndRefusesARepeatedKey()
        {
            KeyButtonMappingInstance2 mapping = new KeyButtonMappingInstance2();
            Assert.True(mapping.AddKey(Key.LeftCtrl));
            Assert.True(mapping.AddKey(Key.D1));
            Assert.True(mapping.AddKey(Key.F12));
            // A key already in the combination is refused with false and is not added a second
            // time.
            Assert.False(mapping.AddKey(Key.D1));

            string ini = mapping.GenerateINIString();
            KeyButtonMappingInstance2 loaded = new KeyButtonMappingInstance2();
            loaded.LoadFromINIString(ini);

            // The INI form lists each key's virtual-key code in the order the keys were added, and
            // loading it restores the same keys.
            Assert.Equal("162,49,123", ini);
            Assert.Equal(ini, loaded.GenerateINIString());
            Assert.Equal("LeftCtrl+1+F12", loaded.GenerateHumanReadableString());
        }

        [Theory]
        [InlineData(Key.A, "65")]
        [InlineData(Key.NumPad0, "96")]
        [InlineData(Key.OemPlus, "187")]
        [InlineData(Key.OemOpenBrackets, "219")]
        [InlineData(Key.Escape, "27")]
        public void OneKeyMappingReadsAsTheKeysName(Key key, string virtualKey)
        {
            KeyButtonMappingInstance2 mapping = new KeyButtonMappingInstance2();
            mapping.AddKey(key);

            // KeyToStringMap gives the virtual-key code as a string, and a one-key mapping's
            // readable text equals that code passed through ConvertVKeyToHumanReadableKey.
            Assert.Equal(virtualKey, InputMappingSystem2.KeyToStringMap[key]);
            Assert.Equal(InputMappingSystem2.ConvertVKeyToHumanReadableKey(virtualKey), mapping.GenerateHumanReadableString());
        }

        [Fact]
        public void SecondButtonIsKeptOnlyWithMultiButton()
        {
            KeyButtonMappingInstance2 mapping = new KeyButtonMappingInstance2();
            Assert.True(mapping.AddEvent(Stick, 1, -1, "Stick", "Button 2", 1));
            // Without multi_b, a second button on the same device replaces the first: button 1
            // becomes 2 and the second slot stays -1.
            Assert.True(mapping.AddEvent(Stick, 2, -1, "Stick", "Button 3", 1));
            Assert.Equal(2, mapping.GetButtonID());
            Assert.Equal(-1, mapping.GetButton2ID());

            mapping.multi_b = true;
            Assert.True(mapping.AddEvent(Stick, 4, -1, "Stick", "Button 5", 1));
            // With multi_b, the next button fills the second slot, and adding that same button
            // again returns false.
            Assert.False(mapping.AddEvent(Stick, 4, -1, "Stick", "Button 5", 1));
            Assert.Equal(2, mapping.GetButtonID());
            Assert.Equal(4, mapping.GetButton2ID());
            Assert.Equal("Stick - Button 3 + Button 5", mapping.GenerateHumanReadableString());

            // A button from another device resets the event: the Throttle guid and button 0 take
            // over, and the second slot goes back to -1.
            Assert.True(mapping.AddEvent(Throttle, 0, -1, "Throttle", "Button 1", 1));
            Assert.Equal(Throttle, mapping.GetGuid());
            Assert.Equal(0, mapping.GetButtonID());
            Assert.Equal(-1, mapping.GetButton2ID());
        }

        [Fact]
        public void CopyJTakesTheEventAndFlagsAndClearEmptiesThem()
        {
            KeyButtonMappingInstance2 mapping = new KeyButtonMappingInstance2();
            mapping.AddKey(Key.B);
            // Button -1 with POV 0 makes this a hat event; its data of 9000 reads as 90 deg.
            mapping.AddEvent(Stick, -1, 0, "Stick", "Hat Switch 1", 9000);
            mapping.bmod = true;
            mapping.smod = true;

            KeyButtonMappingInstance2 copy = new KeyButtonMappingInstance2();
            copy.CopyJ(mapping);

            // CopyJ takes the event and the bmod and smod flags but leaves out the keys.
            Assert.False(copy.HasKeys());
            Assert.Equal(Stick, copy.GetGuid());
            Assert.Equal(0, copy.GetPOVID());
            Assert.Equal(-1, copy.GetButtonID());
            Assert.Equal(9000, copy.GetData());
            Assert.True(copy.bmod && copy.smod);
            Assert.Equal("Stick - Hat Switch 1 90 deg", copy.GenerateHumanReadableString());

            // Clear resets keys, event, guid and flags, while the copy keeps its own event.
            mapping.Clear();

            Assert.False(mapping.HasKeys());
            Assert.False(mapping.HasEvent());
            Assert.Equal(Guid.Empty, mapping.GetGuid());
            Assert.False(mapping.bmod || mapping.smod);
            Assert.True(copy.HasEvent());
        }
    }
}
