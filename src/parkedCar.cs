/// <summary>
/// Plain value types: one holds a parked car's spawn name, time, info and flags, and the other
/// pairs a car string with a slot number.
/// </summary>
public struct parkedCar {
    public string nametoSpawn;
    public int parkTime;
    public CarInfo info;
    /// <summary>
    /// Nullable, so it can be unset as well as true or false.
    /// </summary>
    public bool? forceTicketActivation;
    public bool isReservedForEventCar;
    public bool isSearched;
    public bool isSpecifingParkingCar;
    public bool isTicketed;

    /// <summary>
    /// Arguments map one to one, in declaration order, onto the eight fields.
    /// </summary>
    public parkedCar(string N, int T, CarInfo I, bool? fTA, bool iRFEC, bool iS, bool iSPC, bool iT) {
        nametoSpawn = N;
        parkTime = T;
        info = I;
        forceTicketActivation = fTA;
        isReservedForEventCar = iRFEC;
        isSearched = iS;
        isSpecifingParkingCar = iSPC;
        isTicketed = iT;
    }
}
/// <summary>
/// Pairs a car string with an integer slot, set together by the constructor.
/// </summary>
public struct CarSlot {
    public string car;
    public int slot;

    public CarSlot(string C, int S) {
        car = C;
        slot = S;
    }
}
