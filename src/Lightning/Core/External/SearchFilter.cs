/*
 * Holds the current search criteria and signals subscribers when the criteria are cleared or
 * should be reloaded. Callers set the filter properties, record which named filters hold a value
 * through ChangeFilterByName, and read IsExistMatchingFilter to see whether any criterion is
 * active.
 */
using System.Reactive.Subjects;
using Lightning.Core.Extensions;

namespace Lightning.Core.External;

public class SearchFilter {
    // ReSharper disable once MemberCanBeProtected.Global
    public List<string> ChangedFilterList { get; }

    public SearchFilter() {
        // Field initializers have already created both subjects, so the OnNext inside Clear has a
        // subject to call. Nothing can be subscribed yet, so this first clear signal reaches no
        // one.
        ChangedFilterList = new ();
        Clear();
    }

    public void Clear() {
        FilterTopic = String.Empty;
        FilterLocation = String.Empty;
        FilterGeographicPosition = String.Empty;
        FilterAttribute = String.Empty;
        FilterName = String.Empty;
        FilterClient = new Client();
        FilterOfficerID = Guid.Empty;
        ClaimStatus = null;
        RegistrationDate = null;
        // CaseNum and ChangedFilterList keep their values. The 0 carries no data and only marks
        // that a clear happened.
        FilterClearEvent.OnNext(0);
    }

    public void ChangeFilterByName(string str, string filterName) {
        // Adds a name only when it is absent, so the list never holds duplicates. For example,
        // ("abc", "Topic") adds "Topic", a later ("  ", "Topic") removes it, and any other pair
        // leaves the list unchanged.
        var isExists = ChangedFilterList.Contains(filterName);
        if (!String.IsNullOrWhiteSpace(str) && !isExists)
            ChangedFilterList.Add(filterName);
        else if (String.IsNullOrWhiteSpace(str) && isExists)
            ChangedFilterList.Remove(filterName);
    }

    public void FilterReload(){
        FilterReloadEvent.OnNext(0);
    }

    /// <summary>
    /// A subscriber sees only the signals sent after it subscribes.
    /// </summary>
    private readonly Subject<int> FilterReloadEvent = new ();
    
    public IObservable<int> GetReloadFilterChangeEvent() {
        return FilterReloadEvent;
    }

    private readonly Subject<int> FilterClearEvent = new ();
    
    public IObservable<int> GetClearFilterlEvent() {
        return FilterClearEvent;
    }

    public string FilterTopic { get; set; } = "";

    public string FilterLocation { get; set; } = "";

    public string FilterGeographicPosition { get; set; } = "";

    public string FilterAttribute { get; set; } = "";

    public string FilterName { get; set; } = "";

    public Client FilterClient { get; set; } = new Client();

    public string CaseNum { get; set; } = "";

    public Guid FilterOfficerID { get; set; } = Guid.Empty;

    public ClaimStatus? ClaimStatus { get; set; }

    public DateTimePeriod? RegistrationDate { get; set; }

    public bool IsExistMatchingFilter { 
        get {
            return 
                !String.IsNullOrWhiteSpace(FilterTopic)
                || !String.IsNullOrWhiteSpace(FilterLocation)
                || !String.IsNullOrWhiteSpace(FilterGeographicPosition)
                || !String.IsNullOrWhiteSpace(FilterAttribute)
                || !String.IsNullOrWhiteSpace(FilterName)
                || !Guid.Empty.Equals(FilterClient.Guid)
                || (FilterClient.ClientType == ClientType.ClientPerson && !String.IsNullOrEmpty(FilterClient.LastName))
                || (FilterClient.ClientType == ClientType.ClientLegalEntity && !String.IsNullOrEmpty(FilterClient.Name))
                || ClaimStatus is not null
                || RegistrationDate is not null;
        }
    }
}
