namespace Guzzles
{
    // The phone's speech, given by the platform through DependencyService.
    public interface ITextToSpeech
    {
        void Speak(string text);
    }
}
