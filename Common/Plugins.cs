namespace SYRORIX.TaskScheduler.Plugins;

/// <summary>
/// The kinds of value a plugin job can ask for. The names the parts use for one kind share one
/// value.
/// </summary>
public enum JobParameterType
{
    String = 0,
    Char = 1,
    Integer = 2,
    Double = 3,
    Bool = 4,
    Boolean = Bool,
    Date = 5,
    DateTime = 6,
    FilePath = 7,
    Directory = FilePath,
    Connection = 8,
    Options = 9,
    Job = 10,
    JobMembersData = 11,
    JobMembers = JobMembersData,
}

/// <summary>
/// The name a plugin job is shown under.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class JobNameAttribute : Attribute
{
    public JobNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

/// <summary>
/// One value a plugin job asks for; the job reads it from its merged job data map by name.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class JobParameterAttribute : Attribute
{
    public JobParameterAttribute(JobParameterType type, string name, object? defaultValue = null, bool isRequired = false)
    {
        Type = type;
        Name = name;
        DefaultValue = defaultValue;
        IsRequired = isRequired;
    }

    public JobParameterType Type { get; }
    public string Name { get; }
    public object? DefaultValue { get; set; }
    public bool IsRequired { get; set; }
}

/// <summary>
/// A job parameter with its value, as the client edits it and the trigger stores it.
/// </summary>
public class JobParameter
{
    public JobParameter()
    {
    }

    public JobParameter(JobParameterType type, string name, object? value, bool isRequired)
    {
        Type = type;
        Name = name;
        Value = value;
        IsRequired = isRequired;
    }

    public JobParameterType Type { get; set; }
    public string Name { get; set; } = "";
    public object? Value { get; set; }
    public bool IsRequired { get; set; }
}

/// <summary>
/// Which members of a CAD job a plugin job works on: all of them, or the piecemarks picked.
/// </summary>
public class JobMembersData
{
    private bool _allMembers = true;
    private bool _noDummyMaterialsExceptConcrete;
    private bool _noDummyMaterialsExceptJoists;
    private IList<string> _pieceMarks = new List<string>();

    /// <summary>
    /// Raised when a value changes in place.
    /// </summary>
    public event Action? Updated;

    public bool AllMembers { get => _allMembers; set { _allMembers = value; Updated?.Invoke(); } }
    public bool NoDummyMaterialsExceptConcrete { get => _noDummyMaterialsExceptConcrete; set { _noDummyMaterialsExceptConcrete = value; Updated?.Invoke(); } }
    public bool NoDummyMaterialsExceptJoists { get => _noDummyMaterialsExceptJoists; set { _noDummyMaterialsExceptJoists = value; Updated?.Invoke(); } }
    public IList<string> PieceMarks { get => _pieceMarks; set { _pieceMarks = value; Updated?.Invoke(); } }
}

/// <summary>
/// What the service found at its start: the link to the CAD system, the licence and the data
/// directory.
/// </summary>
public interface ISDS2InitService
{
    InitData GetData();
}

public class InitData
{
    public bool IsLinked { get; set; }
    public string LicenseIsCheckedOut { get; set; } = "";
    public bool DataDirIsOpen { get; set; }
    public bool HasToolBoxLicense { get; set; }
}
