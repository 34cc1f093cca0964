/*
 * Listens on the default microphone and reports speech as prefixed lines on standard output, such
 * as STATUS:, TEXT:, INTERIM: and ERROR:, for another process to read. Main sets up the engine,
 * loads a dictation grammar and a keyword grammar, attaches the handlers and starts continuous
 * recognition. It then blocks on standard input until it reads "stop" or input ends. The handlers
 * only write to the console. The finally block stops and disposes the shared static engine and
 * prints STATUS:STOPPED.
 */
using System;
using System.Speech.Recognition;
using System.Text;

class SpeechBridge
{
    private static SpeechRecognitionEngine sre;
    private static bool isRunning = true;

    static void Main(string[] args)
    {
        // UTF-8 output lets non-ASCII recognized text reach the reading process intact.
        Console.OutputEncoding = Encoding.UTF8;
        
        Console.WriteLine("STARTING_OPTIMIZED_SPEECH");
        try
        {
            sre = new SpeechRecognitionEngine();
            sre.SetInputToDefaultAudioDevice();

            // Tighten recognition noise rejection (filters silence/background noise)
            try { sre.UpdateRecognizerSetting("CFGConfidenceRejectionThreshold", 35); } catch { }
            // Each setting is tried separately with failures ignored, so a recognizer that lacks
            // one setting still gets the rest.
            try { sre.UpdateRecognizerSetting("HighConfidenceThreshold", 80); } catch { }
            try { sre.UpdateRecognizerSetting("NormalConfidenceThreshold", 55); } catch { }
            try { sre.UpdateRecognizerSetting("LowConfidenceThreshold", 30); } catch { }
            try { sre.UpdateRecognizerSetting("ResponseSpeed", 100); } catch { }

            // Primary: Dictation grammar for free-form speech (higher priority)
            var dictation = new DictationGrammar();
            dictation.Name = "DictationGeneral";
            dictation.Weight = 1.0f;
            sre.LoadGrammar(dictation);

            // Secondary: Keyword grammar for streamer commands (boosts recognition of streaming vocabulary)
            try
            {
                // Matches exactly one phrase from this list; if anything in this block throws,
                // recognition continues with dictation alone.
                var keywords = new Choices(
                    "stream", "streaming", "streamer", "live stream", "live",
                    "twitch", "youtube", "shorts", "tiktok", "twitter", "tweet", "post",
                    "video", "clip", "clips", "highlight", "highlights",
                    "gaming", "gameplay", "discord", "community", "drop", "drops", "epic drop",
                    "hot take", "code win", "funny", "boss kill", "rare loot", "gold",
                    "mythic", "dungeon", "raid", "guild",
                    "update", "tonight", "tomorrow", "starting", "now live", "going live",
                    "subscribe", "follower", "followers", "affiliate", "partner",
                    "novarider", "schedule", "routine"
                );
                var keywordBuilder = new GrammarBuilder(keywords);
                var keywordGrammar = new Grammar(keywordBuilder);
                keywordGrammar.Name = "StreamerKeywords";
                keywordGrammar.Weight = 0.8f;
                sre.LoadGrammar(keywordGrammar);
            }
            catch { }

            sre.SpeechRecognized += OnSpeechRecognized;
            sre.SpeechHypothesized += OnSpeechHypothesized;
            sre.SpeechRecognitionRejected += OnSpeechRejected;
            
            // Multiple mode keeps recognizing after each result instead of stopping after the
            // first.
            sre.RecognizeAsync(RecognizeMode.Multiple);
            Console.WriteLine("STATUS:LISTENING");
            Console.Out.Flush();

            string line;
            // The empty loop only keeps the main thread waiting; input is trimmed and compared
            // case-insensitively, so " STOP " ends it, as does closed input returning null.
            while (isRunning && (line = Console.ReadLine()) != null && !line.Trim().Equals("stop", StringComparison.OrdinalIgnoreCase))
            {
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("ERROR:" + ex.Message);
            Console.Out.Flush();
        }
        finally
        {
            // Errors are swallowed here so STATUS:STOPPED is still printed.
            try { if (sre != null) { sre.RecognizeAsyncStop(); sre.Dispose(); } } catch { }
            Console.WriteLine("STATUS:STOPPED");
            Console.Out.Flush();
        }
    }

    private static void OnSpeechRecognized(object sender, SpeechRecognizedEventArgs e)
    {
        if (e.Result == null) return;
        var text = (e.Result.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(text)) return;
        
        // Discard if extremely low confidence and single syllable (usually noise)
        if (e.Result.Confidence < 0.28f && text.Length <= 4) return;

        Console.WriteLine("TEXT:" + text);
        Console.Out.Flush();
    }

    private static void OnSpeechHypothesized(object sender, SpeechHypothesizedEventArgs e)
    {
        if (e.Result == null) return;
        var text = (e.Result.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(text)) return;
        
        // Interim results use a looser filter: "uh" at 0.15 is dropped, while the same word at 0.2
        // is printed.
        if (e.Result.Confidence < 0.2f && text.Length <= 3) return;

        Console.WriteLine("INTERIM:" + text);
        Console.Out.Flush();
    }

    /// <summary>
    /// Rejections produce no output line at all.
    /// </summary>
    private static void OnSpeechRejected(object sender, SpeechRecognitionRejectedEventArgs e)
    {
        // Silently ignore rejected speech (noise/silence)
    }
}
