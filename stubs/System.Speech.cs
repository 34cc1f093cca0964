// Stand-in for the Windows speech recognizer and microphone, compiled in off Windows, where
// System.Speech does not run. The default audio device is the text file named by the environment
// variable SPEECH_BRIDGE_MIC. Each line of it is one utterance: a confidence from 0 to 1
// (invariant culture), then the words heard, e.g. "0.9 going live tonight". A line with a
// confidence and no words is noise. The file is read as its lines come, so a FIFO works too.
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.Speech.Recognition;

public enum RecognizeMode
{
    Multiple
}

// Grammars and settings tune the real recognizer and change nothing here.
public class Choices
{
    public Choices(params string[] phrases)
    {
    }
}

public class GrammarBuilder
{
    public GrammarBuilder(Choices choices)
    {
    }
}

public class Grammar
{
    protected Grammar()
    {
    }

    public Grammar(GrammarBuilder builder)
    {
    }

    public string Name { get; set; }
    public float Weight { get; set; }
}

public class DictationGrammar : Grammar
{
}

public class RecognitionResult
{
    public string Text { get; internal set; }
    public float Confidence { get; internal set; }
}

public class RecognitionEventArgs : EventArgs
{
    public RecognitionResult Result { get; internal set; }
}

public class SpeechRecognizedEventArgs : RecognitionEventArgs
{
}

public class SpeechHypothesizedEventArgs : RecognitionEventArgs
{
}

public class SpeechRecognitionRejectedEventArgs : RecognitionEventArgs
{
}

public class SpeechRecognitionEngine : IDisposable
{
    private readonly object utterance = new object();
    private string microphone;
    private bool stopped;

    public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;
    public event EventHandler<SpeechHypothesizedEventArgs> SpeechHypothesized;
    public event EventHandler<SpeechRecognitionRejectedEventArgs> SpeechRecognitionRejected;

    public void SetInputToDefaultAudioDevice()
    {
        var path = Environment.GetEnvironmentVariable("SPEECH_BRIDGE_MIC");
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            throw new InvalidOperationException("No audio input device: SPEECH_BRIDGE_MIC names no microphone file.");
        }
        microphone = path;
    }

    public void UpdateRecognizerSetting(string settingName, int updatedValue)
    {
    }

    public void LoadGrammar(Grammar grammar)
    {
    }

    // Returns at once; a background thread hears the microphone one utterance at a time.
    public void RecognizeAsync(RecognizeMode mode)
    {
        var thread = new Thread(Listen);
        thread.IsBackground = true;
        thread.Start();
    }

    private void Listen()
    {
        // Like a device, the microphone delivers its first audio a moment after it starts.
        Thread.Sleep(100);
        foreach (var line in File.ReadLines(microphone))
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            lock (utterance)
            {
                if (stopped) return;
                var confidence = float.Parse(words[0], CultureInfo.InvariantCulture);
                if (words.Length == 1)
                {
                    var noise = new RecognitionResult { Text = "", Confidence = confidence };
                    SpeechRecognitionRejected?.Invoke(this, new SpeechRecognitionRejectedEventArgs { Result = noise });
                    continue;
                }
                // The guess grows word by word, up to the whole utterance, before the final result.
                for (var count = 1; count < words.Length; count++)
                {
                    var partial = new RecognitionResult { Text = string.Join(" ", words, 1, count), Confidence = confidence };
                    SpeechHypothesized?.Invoke(this, new SpeechHypothesizedEventArgs { Result = partial });
                }
                var result = new RecognitionResult { Text = string.Join(" ", words, 1, words.Length - 1), Confidence = confidence };
                SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs { Result = result });
            }
        }
    }

    // Ends recognition after the current utterance, waiting for it; safe when never started.
    public void RecognizeAsyncStop()
    {
        lock (utterance)
        {
            stopped = true;
        }
    }

    public void Dispose()
    {
        RecognizeAsyncStop();
    }
}
