using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the questions for each level, read from an encrypted CSV asset. It survives scene loads,
/// so the parsed data is shared.
/// </summary>
public class QuestionDb : MonoBehaviour
{
    //List<question> against each level
    private List<List<Question>> questions;

    public TextAsset dataFile;
    private bool loadedData;
    private int randomSeed;
    
    private int levelNumber = -1; // -1 = no level loaded


    public QuestionDb()
    {
        questions = new List<List<Question>>();
    }
    
    void Start()
    {
        
        ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier,"ZPLAYERPREFS_SALT_PLACEHOLDER");

        // This object stays around between scenes!
        DontDestroyOnLoad(gameObject);

        LoadData();
    }

    void Update()
    {

    }

    public Question getQuestion(int difficulty_level, int question)
    {
        LoadData(); // lazy way to ensure loaded data
        // Neither index is checked; an out-of-range level or question throws.
        return questions[difficulty_level][question];
    }

    // Loads a line and adds it as new level, or to current level.
    private void LoadItem(int line_index, List<string> line) {

        // A row starting with "Level" opens a new level. Any other row is question, hint, then
        // answers, with empty answer cells dropped. Rows before the first "Level" are logged and
        // skipped. A question row needs at least two cells.
        if (line.TrueForAll(string.IsNullOrEmpty))
        { // skip blank lines
            return;
        }
        if (line[0] == "Level")
        { // load new level

            levelNumber = levelNumber + 1;
            questions.Add(new List<Question>());

        }
        else
        {
            if(levelNumber < 0)
            {
                Debug.Log("Level number not loaded");
                
                return;
            }
            Question q = new Question();
            q.question = line[0];
            line.RemoveAt(0);
            q.hint = line[0];
            line.RemoveAt(0);

            foreach (string string_item in line)
            {
                if (string_item.Length > 0)
                { // ignore blank entries to start with
                    q.answers.Add(string_item);
                }
            }

            questions[levelNumber].Add(q);
        }
    }

    public void LoadData()
    {

        string encryptedText = dataFile.text;
        string source = ZPlayerPrefs.decryptFileString(encryptedText);

        // Parsing runs only once per instance; later calls return here.
        if (loadedData)
        {
            return; // lazy way to ensure data loaded
        }

        // The seed is stored on first run as a value from 0 to 999 and reused after that. Anything
        // drawn while seeded therefore repeats across sessions.
        randomSeed = ZPlayerPrefs.GetInt("LevelSeed", -1);

        if (randomSeed < 0) // if 'no random seed stored'
        {
            randomSeed = UnityEngine.Random.Range(0, 1000); // get one...
            ZPlayerPrefs.SetInt("LevelSeed", randomSeed); // ..and store it
        }

        // The global generator is put back at the end, so seeding here leaves other callers'
        // sequence unchanged.
        UnityEngine.Random.State savedState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(randomSeed);

        // Split the answer with questions
        const char Quote = '"';
        const char Comma = ',';
        const char LF = '\n';

        int _pos = 0, _length = source.Length, _line = 0;
        List<string> _row = new List<string>();
        StringBuilder _sb = new StringBuilder(string.Empty);
        bool _inQuote = false;

        // Minimal CSV reader. Inside quotes, commas and line breaks stay in the value, and a
        // doubled quote gives one quote.
        while (_pos < _length)
        {
            char _current = source[_pos++];
            switch (_current)
            {
                case Quote:
                    if (!_inQuote)
                    {
                        // If a value starts with a quote, we're inside a quoted value.  Otherwise, something is malformed.
                        _inQuote = true;
                    }
                    else
                    {
                        // Found a quote character and we are inside a quoted value.  Check for doubled-up quotes (escaped quote characters).
                        if (_pos == _length)
                        {
                            // A closing quote as the file's last character also ends the row.
                            _inQuote = false; /* eof */
                            _row.Add(_sb.ToString());
                            _sb.Length = 0;
                            LoadItem(_line++, _row);
                            _row.Clear();
                        }
                        else if (source[_pos] == Quote)
                        {
                            _sb.Append(Quote);
                            _pos++;
                        }
                        else
                        {
                            _inQuote = false;
                        }
                    }
                    break;
                case Comma:
                case LF:
                // A bare CR ends a cell but not the row. So "a,b\r\n" gives the row a, b, "" and
                // LoadItem ignores the trailing empty cell.
                case '\r':
                    if (_inQuote)
                    {
                        _sb.Append(_current);
                    }
                    else
                    {
                        _row.Add(_sb.ToString());
                        _sb.Length = 0;
                        // A separator as the file's last character flushes the row here, so the
                        // check after the loop finds nothing left.
                        if (_current == LF || _pos == _length)
                        {
                            LoadItem(_line++, _row);
                            _row.Clear();
                        }
                    }
                    break;
                default:
                    _sb.Append(_current);
                    break;
            }
        }
        // Catches a final row that has no line break.
        if (_sb.Length > 0 || _row.Count > 0)
        { // last line without a newline
            _row.Add(_sb.ToString());
            LoadItem(_line++, _row);
        }

        loadedData = true;
        UnityEngine.Random.state = savedState;
    }
}
