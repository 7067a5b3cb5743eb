namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Tek bir makine kimliği bileşeni: Source = kaynak anahtarı (MachineIdSource), Fingerprint = bileşenin parmak izi.
/// </summary>
public sealed record MachineIdComponent(string Source, string Fingerprint);
