// Stand-in for the phone's text-to-speech: prints the text it is asked to say.
using System;
using Guzzles;

namespace AlphaSlidePro.Droid
{
    public class TextToSpeech : ITextToSpeech
    {
        public string LastSpoken { get; private set; }

        public void Speak(string text)
        {
            LastSpoken = text;
            Console.WriteLine("[speech] " + text);
        }
    }
}
