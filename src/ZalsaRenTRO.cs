// The older pages import these namespaces; nothing in them is used here, so they are declared empty.
namespace ZalsaRenTRO.DRALATRACommon { }
namespace ZalsaRenTRO.RasMgr { }
namespace ZalsaRenTRO.SelriFen { }
