using System.Runtime.InteropServices;

// An ActiveX control: its types are seen by COM, and its type library has this id
[assembly: ComVisible(true)]
[assembly: Guid("4D3B1C02-AF7B-46B3-971C-A03AB0B70B29")]
