/*
 * Renders the AkisEditor rundown editor entirely through RenderTreeBuilder calls, reading the
 * component's fields and properties and wiring each control to handler methods on the same class.
 * Rundown-level state drives the top bar and the chroma strip: akislar, akisId, akis, mesaj,
 * kromAcik and YayindaAcik. The row list comes from satirlar, and SelSatir picks the row whose
 * settings, preview and graphics fill the middle column. Row settings are written straight into
 * the row object and saved through SatirKaydet on each committed change. The right column edits
 * one shared form object whose values are committed only when its save button runs GrafikKaydet.
 * Every handler wired here makes the component render again, so the whole tree is rebuilt from
 * state after each event.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Shared;

/// <summary>Yayın akışı (rundown) editörü: satırlara grafik yerleştir, satırın pencere
/// düzenini seç ve seçili satırın önizlemesini gör.</summary>
public partial class AkisEditor : ComponentBase
{
    /// <summary>
    /// Builds the whole editor by hand: a top bar, an optional chroma strip, then three columns for
    /// the rows, the selected row and the graphic form. Every sequence number is a literal tied to
    /// one call site. The diff pairs frames across renders by these numbers, so they must stay
    /// constant and rise down the method, and they must never be computed or shared between two
    /// call sites. A loop reuses the same numbers on every pass, which is why the repeated rows and
    /// graphics also carry keys.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The root element opened here is closed by the method's final CloseElement. Every branch
        // in between opens and closes its own elements in pairs, so one missing or extra
        // CloseElement in any branch would move everything after it into the wrong parent.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "akp");

        // Üst çubuk — akış seçimi ve akış işlemleri
        builder.OpenElement(2, "div");
        // The top bar renders in every state, whether or not a rundown is loaded, and closes
        // before the chroma strip and the body begin.
        builder.AddAttribute(3, "class", "ak-top");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "ak-lbl");
        // Visible text throughout is fetched by key through L.T. Some calls pass an extra argument
        // alongside the key, such as a count or an option number.
        builder.AddContent(6, L.T("akis.etiket"));
        builder.CloseElement();
        // The picker appears only once at least one rundown exists. With none, only the name box
        // and the create button are shown.
        if (akislar.Count > 0)
        {
            // The picker lists akislar in their stored order, and its options are added inside
            // this select before it closes after the loop.
            builder.OpenElement(7, "select");
            builder.AddAttribute(8, "style", "min-width:190px");
            // FormatValue turns the int akisId into text for the value attribute, so the option
            // whose value is that Id shows as chosen.
            builder.AddAttribute(9, "value", BindConverter.FormatValue(akisId));
            // akisId is assigned before AkisSecildi is awaited, so the load runs with the new Id.
            // The component renders once when the handler first yields and again when the task
            // finishes.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, async (int v) => { akisId = v; await AkisSecildi(); }, akisId));
            // Marks value as the attribute the binder above keeps in sync. The renderer then
            // treats the browser-side edit as already applied and does not overwrite it on the
            // next render. It must follow the binder on the same element, as it does for every
            // bound control below.
            builder.SetUpdatesAttributeName("value");
            // The options carry no key. When akislar changes, the diff matches them by position
            // and rewrites their value and text in place, which plain options tolerate.
            foreach (var a in akislar)
            {
                builder.OpenElement(11, "option");
                builder.AddAttribute(12, "value", a.Id);
                builder.AddContent(13, a.Name);
                builder.CloseElement();
            }
            // This close runs only inside the branch that opened the select. With no rundowns,
            // neither the open nor the close runs.
            builder.CloseElement();
        }
        // Bound on change, so the typed name reaches yeniAkisAd when the box loses focus. That
        // change fires before the create button's click, so AkisEkle sees the text just typed.
        builder.OpenElement(14, "input");
        // The placeholder is localised and shows only while the box is empty.
        builder.AddAttribute(15, "placeholder", L.T("akis.yeni_ad_ph"));
        builder.AddAttribute(16, "style", "width:170px");
        builder.AddAttribute(17, "value", BindConverter.FormatValue(yeniAkisAd));
        // The binder is a plain setter with no save call. The typed name sits in yeniAkisAd until
        // the create button runs AkisEkle.
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, v => yeniAkisAd = v, yeniAkisAd));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // The sequence jumps from 18 to 20 here. Gaps like this are allowed, because the diff only
        // needs each number to be fixed to its call site and to increase down the method.
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "ak-btn");
        // The create button renders in every state, including before any rundown exists. Nothing
        // in this markup disables it when yeniAkisAd is blank.
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AkisEkle));
        builder.AddContent(23, L.T("akis.olustur"));
        builder.CloseElement();
        // Everything after the separator needs a loaded rundown, and all of it disappears while
        // akis is null.
        if (akis is not null)
        {
            // The separator is a fixed HTML fragment passed as raw markup in a single frame. It
            // never changes, so it needs no attribute frames of its own.
            builder.AddMarkupContent(24, "<span style=\"width:1px;height:20px;background:var(--line)\"></span>");
            builder.OpenElement(25, "input");
            builder.AddAttribute(26, "title", L.T("akis.ad_ipucu"));
            builder.AddAttribute(27, "style", "width:180px");
            // The box shows the loaded rundown's Name. A committed edit writes straight into akis
            // rather than into a separate field, and then AkisAdKaydet runs.
            builder.AddAttribute(28, "value", BindConverter.FormatValue(akis.Name));
            // akis was non-null when this input rendered. The ! on akis and on v only silences
            // nullability warnings and checks nothing when the change arrives.
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, async (string? v) => { akis!.Name = v!; await AkisAdKaydet(); }, akis.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(31, "button");
            // While the chroma strip is open the class is "ak-btn on", and otherwise it is "ak-btn
            // " with a trailing space, which a class list ignores.
            builder.AddAttribute(32, "class", "ak-btn " + (kromAcik ? "on" : ""));
            // This only flips local state and saves nothing. The chroma strip below renders only
            // while kromAcik is true and a rundown is loaded.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => kromAcik = !kromAcik));
            builder.AddAttribute(34, "title", L.T("akis.krom_ipucu"));
            // The count on the label is taken from KromSet, the same set the chips read and
            // KromToggle changes.
            builder.AddContent(35, L.T("akis.krom", KromSet.Count));
            builder.CloseElement();
            // While YayindaAcik is true a status label replaces the button, so YayindaKullan
            // cannot be triggered again from here.
            if (YayindaAcik)
            {
                builder.OpenElement(36, "span");
                // The status label uses the ak-ok class, the same class as the message span at the
                // far end of the bar.
                builder.AddAttribute(37, "class", "ak-ok");
                builder.AddContent(38, L.T("akis.yayinda_acik"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "class", "ak-btn");
                // YayindaKullan is reachable only while YayindaAcik is false. After it runs, the
                // next render shows the status label if YayindaAcik has become true.
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, YayindaKullan));
                builder.AddContent(42, L.T("akis.yayinda_kullan"));
                builder.CloseElement();
            }
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "ak-btn dan");
            // One click runs AkisSil directly. No confirmation step is rendered around this
            // button, and it shares the dan class with the graphic delete buttons.
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AkisSil));
            builder.AddContent(46, L.T("akis.sil"));
            builder.CloseElement();
        }
        builder.AddMarkupContent(47, "<div style=\"flex:1\"></div>");
        // The message is pushed to the far end of the bar by the flex spacer above. A null mesaj
        // renders nothing.
        if (mesaj is not null)
        {
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "ak-ok");
            // mesaj is added as plain text content, so any markup it holds is escaped rather than
            // interpreted.
            builder.AddContent(50, mesaj);
            builder.CloseElement();
        }
        // Closes the top bar. The chroma strip and the body that follow are its siblings inside
        // the root.
        builder.CloseElement();

        // Bu akışa özel kroma nesneleri
        if (kromAcik && akis is not null)
        {
            // The strip sits between the top bar and the body. When kromAcik turns false it is
            // removed from the tree, not just hidden.
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "ak-krom");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "ak-lbl");
            builder.AddAttribute(55, "style", "margin-right:4px");
            builder.AddContent(56, L.T("akis.krom_baslik"));
            builder.CloseElement();
            // Every catalog entry gets a chip. Membership in KromSet only decides the "on" class,
            // and a click passes the entry's key to KromToggle.
            foreach (var o in SceneObjectCatalog.All)
            {
                builder.OpenElement(57, "span");
                // Chips are not keyed, so they follow the order of SceneObjectCatalog.All on every
                // render and the diff pairs them by position.
                builder.AddAttribute(58, "class", "ak-chip " + (KromSet.Contains(o.Key) ? "on" : ""));
                // o is a fresh variable on each pass, so every chip toggles its own key.
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KromToggle(o.Key)));
                builder.AddContent(60, L.TOr(o.AdKey, o.Ad));
                builder.CloseElement();
            }
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "ak-note");
            builder.AddAttribute(63, "style", "flex-basis:100%;margin-top:2px");
            // The string returned by L.T is inserted as raw markup, not escaped, so it can carry
            // tags. The same holds for every MarkupString further down.
            builder.AddContent(64, new MarkupString(L.T("akis.krom_metin")));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The body holds the three columns and is always rendered. Each column shows a hint
        // instead of content when the data it needs is missing.
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "ak-body");

        // SOL — satırlar
        builder.OpenElement(67, "div");
        // The left column lists the rundown's rows. Its header and count render even without a
        // loaded rundown.
        builder.AddAttribute(68, "class", "ak-col ak-col-list");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "ak-head");
        builder.OpenElement(71, "span");
        builder.AddContent(72, L.T("akis.satirlar"));
        builder.CloseElement();
        builder.AddMarkupContent(73, "<span style=\"flex:1\"></span>");
        builder.OpenElement(74, "span");
        builder.AddAttribute(75, "style", "font-weight:600;letter-spacing:0;color:var(--dim)");
        // The count is satirlar.Count passed to L.T. It is shown whether or not akis is loaded,
        // because this header sits outside the akis check.
        builder.AddContent(76, L.T("akis.satir_sayisi", satirlar.Count));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "ak-scroll");
        // With no rundown loaded the column shows only a hint, because the add buttons need a
        // rundown to attach rows to.
        if (akis is null)
        {
            // This hint replaces both the add buttons and the row list. satirlar is not iterated
            // while akis is null.
            builder.OpenElement(80, "p");
            builder.AddAttribute(81, "class", "ak-note");
            builder.AddContent(82, L.T("akis.once_olustur"));
            builder.CloseElement();
        }
        else
        {
            // The first group of buttons calls SatirEkle. The second group wires
            // SahnelerdenSatirUret and ProfildenOrnekAkis directly as click handlers.
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "style", "display:flex;flex-wrap:wrap;gap:6px;margin-bottom:2px");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "class", "ak-btn");
            // Both add buttons pass the same first three arguments, with "koru" as the window
            // mode, and differ only in the last flag. The second button is the one for moment
            // rows, the kind the list marks with the anlik class.
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirEkle(null, "koru", null, false)));
            builder.AddContent(88, L.T("akis.sahne_satiri"));
            builder.CloseElement();
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "class", "ak-btn");
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirEkle(null, "koru", null, true)));
            builder.AddAttribute(93, "title", L.T("akis.anlik_satir_ipucu"));
            builder.AddContent(94, L.T("akis.anlik_satir"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "style", "display:flex;flex-wrap:wrap;gap:6px;margin-bottom:4px");
            builder.OpenElement(98, "button");
            builder.AddAttribute(99, "class", "ak-btn");
            // SahnelerdenSatirUret is wired as a parameterless click handler. Its button is the
            // only add button in this column that can be disabled.
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SahnelerdenSatirUret));
            // A false disabled value is dropped from the markup entirely. The button is therefore
            // disabled only when there are no scenes, and its label shows the scene count.
            builder.AddAttribute(101, "disabled", scenes.Count == 0);
            builder.AddContent(102, L.T("akis.sahnelerden", scenes.Count));
            builder.CloseElement();
            builder.OpenElement(104, "button");
            builder.AddAttribute(105, "class", "ak-btn");
            // ProfildenOrnekAkis has no disabled state here and is offered whenever a rundown is
            // loaded, even when it already has rows.
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ProfildenOrnekAkis));
            builder.AddContent(107, L.T("akis.profilden"));
            builder.CloseElement();
            builder.CloseElement();
            // n is the zero-based position. It feeds the displayed number (n + 1) and disables the
            // arrows at either end.
            foreach (var (it, n) in satirlar.Select((x, i) => (x, i)))
            {
                builder.OpenElement(108, "div");
                // "sel" marks the selected row and "anlik" marks rows with IsMoment. An empty
                // branch just leaves spaces in the class string.
                builder.AddAttribute(109, "class", "ak-item " + (selSatirId == it.Id ? "sel" : "") + " " + (it.IsMoment ? "anlik" : ""));
                // Each foreach pass has its own it variable. This lambda and the button lambdas
                // below therefore act on the row they were rendered for, not on the last row in
                // the list.
                builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirSec(it)));
                // The key ties this row's frame to the row Id. When rows are moved, duplicated or
                // deleted, the diff then moves the existing element instead of rewriting its
                // neighbours' text and handlers. Keys must be unique among siblings, and two rows
                // with the same Id make the render throw.
                builder.SetKey(it.Id);
                builder.OpenElement(111, "span");
                builder.AddAttribute(112, "class", "ak-item-no");
                // The shown number is the row's current position plus one, so it changes as rows
                // move while the key stays with the row Id. For the third row, n is 2 and 3 is
                // shown.
                builder.AddContent(113, n + 1);
                builder.CloseElement();
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "style", "flex:1;min-width:0");
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "ak-item-ad");
                // A blank or whitespace-only name shows a placeholder label. The stored Name is
                // left as it is.
                builder.AddContent(119, string.IsNullOrWhiteSpace(it.Name) ? L.T("akis.adsiz_satir") : it.Name);
                builder.CloseElement();
                builder.OpenElement(121, "div");
                builder.AddAttribute(122, "class", "ak-item-alt");
                // Moment rows show a fixed description in place of the PencereMetni summary.
                builder.AddContent(123, it.IsMoment ? L.T("akis.anlik_aciklama") : PencereMetni(it));
                builder.CloseElement();
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "ak-item-cips");
                // Elemanlar is called with the row Id for these tags and again for the empty check
                // below. The tags carry no key, so within a row they are matched by position.
                foreach (var el in Elemanlar(it.Id))
                {
                    // Find can return null for a Kind missing from the catalog. The tag then falls
                    // back to a dark background, white text and the raw Kind string.
                    var so = SceneObjectCatalog.Find(el.Kind);
                    builder.OpenElement(127, "span");
                    builder.AddAttribute(128, "class", "ak-tag");
                    // Background and text colour are joined into one style string. A catalog Color
                    // or Fg value is therefore inserted into the CSS exactly as stored.
                    builder.AddAttribute(129, "style", "background:" + (so?.Color ?? "#262e42") + ";color:" + (so?.Fg ?? "#fff"));
                    // The hover title uses the same summary the middle column prints for the
                    // selected row's graphics.
                    builder.AddAttribute(130, "title", RundownData.Summary(el.Kind, el.DataJson, L));
                    // The tag's visible text is the Kind's display name from
                    // RundownData.ElemanAdi. The title set above holds the summary built from the
                    // element's DataJson.
                    builder.AddContent(131, RundownData.ElemanAdi(el.Kind, L));
                    builder.CloseElement();
                }
                // The hint appears only when the row has no graphics, which is also when the loop
                // above rendered no tags.
                if (Elemanlar(it.Id).Count == 0)
                {
                    builder.OpenElement(132, "span");
                    builder.AddAttribute(133, "class", "ak-el-bos");
                    builder.AddContent(134, L.T("akis.grafik_yok"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                // The action box sits inside the row div, after the text block, and holds four
                // buttons. Each passes the row object itself to its handler.
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "ak-mini");
                // Clicks on the arrow, duplicate and delete buttons stop at this box. Without the
                // stop they would bubble to the row's own click handler, and moving or deleting a
                // row would also select it.
                builder.AddEventStopPropagationAttribute(138, "onclick", true);
                builder.OpenElement(139, "button");
                // SatirTasi receives the row object and a step of -1. The down arrow calls the
                // same handler with +1.
                builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirTasi(it, -1)));
                // The up arrow is disabled only on the first row.
                builder.AddAttribute(141, "disabled", n == 0);
                builder.AddAttribute(142, "title", L.T("ortak.yukari"));
                builder.AddMarkupContent(143, "▲");
                builder.CloseElement();
                builder.OpenElement(145, "button");
                builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirTasi(it, +1)));
                // With a single row, n is both 0 and Count - 1, so both arrows are disabled.
                builder.AddAttribute(147, "disabled", n == satirlar.Count - 1);
                builder.AddAttribute(148, "title", L.T("ortak.asagi"));
                builder.AddMarkupContent(149, "▼");
                builder.CloseElement();
                builder.OpenElement(151, "button");
                // SatirCogalt receives the row object. The duplicate it produces must get an Id
                // different from every other row, because the row keys have to stay unique among
                // siblings.
                builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirCogalt(it)));
                builder.AddAttribute(153, "title", L.T("ortak.cogalt"));
                builder.AddMarkupContent(154, "⧉");
                builder.CloseElement();
                builder.OpenElement(156, "button");
                // SatirSil is called straight from the click with the row object. The middle and
                // right columns then render from whatever SelSatir returns after the handler.
                builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SatirSil(it)));
                builder.AddAttribute(158, "title", L.T("ortak.sil"));
                builder.AddMarkupContent(159, "✕");
                builder.CloseElement();
                // Closes the action box and then the row div. The key set earlier in the pass
                // applies to that outer div.
                builder.CloseElement();
                builder.CloseElement();
            }
            // Shown under the add buttons while the rundown has no rows, and the buttons stay
            // usable.
            if (satirlar.Count == 0)
            {
                builder.OpenElement(160, "p");
                builder.AddAttribute(161, "class", "ak-note");
                builder.AddContent(162, new MarkupString(L.T("akis.satir_yok")));
                builder.CloseElement();
            }
        }
        // Closes the scroll area and then the left column. Both closes run whether or not a
        // rundown is loaded.
        builder.CloseElement();
        builder.CloseElement();

        // ORTA — seçili satırın grafikleri
        builder.OpenElement(164, "div");
        // The middle column edits the selected row, previews it and lists its graphics. All of
        // that content depends on SelSatir.
        builder.AddAttribute(165, "class", "ak-col ak-col-mid");
        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "ak-head");
        builder.OpenElement(168, "span");
        builder.AddContent(169, L.T("akis.secili_satir"));
        builder.CloseElement();
        // SelSatir is read here for the header, again for the body, and twice more in the right
        // column. Each read is a separate property access within the same render.
        var baslikSatir = SelSatir;
        // The header prints the stored name even when it is blank, whereas the list shows a
        // placeholder for blank names.
        if (baslikSatir is not null)
        {
            builder.OpenElement(170, "span");
            builder.AddAttribute(171, "style", "font-weight:700;letter-spacing:0;color:var(--text2);font-size:13px");
            builder.AddContent(172, baslikSatir.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(174, "div");
        builder.AddAttribute(175, "class", "ak-scroll");
        // The handlers below capture this local. An edit therefore applies to the row that was
        // selected when the control rendered, even if the selection changes before the event
        // arrives.
        var satir = SelSatir;
        // With no row selected, this column shows only a hint, and the form column shows its own
        // hint as well.
        if (satir is null)
        {
            builder.OpenElement(176, "p");
            builder.AddAttribute(177, "class", "ak-note");
            builder.AddContent(178, L.T("akis.satir_sec_metin"));
            builder.CloseElement();
        }
        else
        {
            // Satırın adı, pencere düzeni ve notu/süresi
            builder.OpenElement(179, "div");
            // The first settings line holds the row name, the window mode, the optional scene
            // picker and the moment checkbox.
            builder.AddAttribute(180, "class", "ak-ayar");
            builder.OpenElement(181, "input");
            builder.AddAttribute(182, "placeholder", L.T("akis.satir_ad_ph"));
            builder.AddAttribute(183, "style", "flex:2;min-width:170px");
            builder.AddAttribute(184, "value", BindConverter.FormatValue(satir.Name));
            // Row fields save on change, not on input. SatirKaydet runs once per committed edit
            // (blur or Enter), after the new value has been written into the same row object the
            // list renders. The graphic form in the right column binds on input and saves nothing
            // until GrafikKaydet.
            builder.AddAttribute(185, "onchange", EventCallback.Factory.CreateBinder(this, async (string? v) => { satir.Name = v!; await SatirKaydet(satir); }, satir.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(187, "select");
            builder.AddAttribute(188, "style", "flex:1;min-width:160px");
            // The three options below cover every value this select writes. A stored WindowMode
            // outside them matches no option.
            builder.AddAttribute(189, "value", BindConverter.FormatValue(satir.WindowMode));
            // "koru", "sahne" and "kaldir" are the WindowMode strings that get stored. Leaving
            // "sahne" does not clear SceneId, which is kept as it was.
            builder.AddAttribute(190, "onchange", EventCallback.Factory.CreateBinder(this, async (string? v) => { satir.WindowMode = v!; await SatirKaydet(satir); }, satir.WindowMode));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(191, "option");
            // "koru" is also the mode that both add buttons in the left column pass to SatirEkle,
            // so new rows start with this option shown.
            builder.AddAttribute(192, "value", "koru");
            builder.AddContent(193, L.T("akis.pencere_koru"));
            builder.CloseElement();
            builder.OpenElement(195, "option");
            builder.AddAttribute(196, "value", "sahne");
            builder.AddContent(197, L.T("akis.pencere_sahne"));
            builder.CloseElement();
            builder.OpenElement(199, "option");
            builder.AddAttribute(200, "value", "kaldir");
            builder.AddContent(201, L.T("akis.pencere_kaldir"));
            builder.CloseElement();
            builder.CloseElement();
            // Compared as an exact string: any mode other than "sahne" hides the scene picker.
            if (satir.WindowMode == "sahne")
            {
                builder.OpenElement(202, "select");
                builder.AddAttribute(203, "style", "flex:1;min-width:150px");
                // Only a SceneId equal to one of the scenes' Ids makes a named option show as
                // chosen.
                builder.AddAttribute(204, "value", BindConverter.FormatValue(satir.SceneId));
                // Picking a scene stores its Id on the row and saves it at once, like the other
                // row fields.
                builder.AddAttribute(205, "onchange", EventCallback.Factory.CreateBinder(this, async (int? v) => { satir.SceneId = v; await SatirKaydet(satir); }, satir.SceneId));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(206, "option");
                // The value attribute with no argument gives this placeholder option an empty
                // value. Choosing it makes the int? binder set SceneId to null, which is then
                // saved.
                builder.AddAttribute(207, "value");
                builder.AddContent(208, L.T("akis.sahne_sec"));
                builder.CloseElement();
                // The scene options come from the same scenes list whose count labels the generate
                // button in the left column. They are unkeyed and follow its order.
                foreach (var sh in scenes)
                {
                    builder.OpenElement(209, "option");
                    builder.AddAttribute(210, "value", sh.Id);
                    builder.AddContent(211, sh.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // The checkbox sits inside the label, so a click on the label text also toggles it and
            // fires the same change handler.
            builder.OpenElement(212, "label");
            builder.AddAttribute(213, "style", "display:flex;align-items:center;gap:5px;font-size:12px;color:var(--text2);cursor:pointer;white-space:nowrap");
            builder.AddAttribute(214, "title", L.T("akis.anlik_kutu_ipucu"));
            builder.OpenElement(215, "input");
            builder.AddAttribute(216, "type", "checkbox");
            builder.AddAttribute(217, "style", "padding:0");
            // Bound through checked rather than value, with a bool binder. The attribute named in
            // SetUpdatesAttributeName below must match it.
            builder.AddAttribute(218, "checked", BindConverter.FormatValue(satir.IsMoment));
            // Ticking the box makes the row a moment row: the list then gives it the anlik class
            // and its fixed description. The save runs at once.
            builder.AddAttribute(219, "onchange", EventCallback.Factory.CreateBinder(this, async (bool v) => { satir.IsMoment = v; await SatirKaydet(satir); }, satir.IsMoment));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(220, " ");
            builder.AddContent(221, L.T("akis.anlik_kutu"));
            builder.CloseElement();
            builder.CloseElement();
            // The second settings line holds the note and the duration. Each is saved on change in
            // the same way as the first line.
            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "class", "ak-ayar");
            builder.OpenElement(225, "input");
            builder.AddAttribute(226, "placeholder", L.T("akis.not_ph"));
            builder.AddAttribute(227, "style", "flex:1;min-width:200px");
            builder.AddAttribute(228, "value", BindConverter.FormatValue(satir.Note));
            builder.AddAttribute(229, "onchange", EventCallback.Factory.CreateBinder(this, async (string? v) => { satir.Note = v!; await SatirKaydet(satir); }, satir.Note));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(231, "input");
            // type=number makes the browser offer a numeric control, but its value still arrives
            // as text for the int binder to parse.
            builder.AddAttribute(232, "type", "number");
            builder.AddAttribute(233, "min", "0");
            // The 0..3600 range exists only on the browser control. The binder stores whatever
            // integer it parses and passes it to SatirKaydet.
            builder.AddAttribute(234, "max", "3600");
            builder.AddAttribute(235, "title", L.T("akis.sure_ipucu"));
            builder.AddAttribute(236, "style", "width:90px");
            // Formatting and parsing both use the invariant culture, so the number round-trips the
            // same way whatever the server culture is.
            builder.AddAttribute(237, "value", BindConverter.FormatValue(satir.DurationSec, CultureInfo.InvariantCulture));
            // An emptied box binds as 0 and is saved. Text the binder cannot parse as an int
            // leaves DurationSec unchanged, and no save runs.
            builder.AddAttribute(238, "onchange", EventCallback.Factory.CreateBinder(this, async (int v) => { satir.DurationSec = v; await SatirKaydet(satir); }, satir.DurationSec, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The unit text after the box comes from L.T and is added as plain text.
            builder.OpenElement(240, "span");
            builder.AddAttribute(241, "class", "ak-note");
            builder.AddContent(242, L.T("akis.sure_birim"));
            builder.CloseElement();
            builder.CloseElement();

            // Bu satırın önizlemesi.
            var (etkinSahne, miras, pencereYok) = EtkinSahne(satir);
            // EtkinSahne, called just above, gives the scene whose windows the preview draws, or
            // null, plus two flags. pencereYok and miras change only this note, while the drawing
            // below uses etkinSahne alone.
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "style", "display:flex;align-items:center;gap:8px;margin-top:4px");
            builder.OpenElement(245, "span");
            builder.AddAttribute(246, "class", "ak-lbl");
            builder.AddContent(247, L.T("akis.onizleme"));
            builder.CloseElement();
            builder.OpenElement(249, "span");
            builder.AddAttribute(250, "class", "ak-note");
            // pencereYok is tested first, so it takes priority over a resolved scene. While it is
            // true the note never names etkinSahne, even if windows for that scene are drawn
            // below.
            if (pencereYok)
            {
                builder.AddContent(251, L.T("akis.pencere_yok"));
                // When miras is true, one more localised phrase is appended to the no-window text.
                // When it is false an empty string is added, which renders nothing.
                builder.AddContent(252, miras ? L.T("akis.onceki_satirdan") : "");
            }
            else if (etkinSahne is not null)
            {
                // With a resolved scene the note reads the localised prefix, a space, the scene
                // Name in bold, and then the miras phrase if that flag is set.
                builder.AddContent(253, L.T("akis.pencereler_sahne"));
                builder.AddContent(254, " ");
                builder.OpenElement(255, "b");
                builder.AddContent(256, etkinSahne.Name);
                builder.CloseElement();
                builder.AddContent(257, miras ? L.T("akis.miras") : "");
            }
            else
            {
                // This branch runs when there is neither a no-window result nor a scene, and the
                // note falls back to the sahne_belirsiz text.
                builder.AddContent(258, L.T("akis.sahne_belirsiz"));
            }
            // The sematik text is appended after whichever branch ran, so every note ends with it.
            builder.AddContent(259, L.T("akis.sematik"));
            builder.CloseElement();
            builder.CloseElement();
            // The preview box holds the scene's windows first and the graphic boxes after them.
            // WinBox and each box's Konum supply the placement styles.
            builder.OpenElement(261, "div");
            builder.AddAttribute(262, "class", "ak-onizleme");
            // Windows are drawn only when a scene resolved, and only the visible ones. A window's
            // name bar needs both ShowName and a non-blank name.
            if (etkinSahne is not null)
            {
                // Windows are rendered unkeyed, in the order Pencereler returns them for the scene
                // Id, so the diff pairs them by position between renders.
                foreach (var w in Pencereler(etkinSahne.Id).Where(w => w.Visible))
                {
                    builder.OpenElement(263, "div");
                    builder.AddAttribute(264, "class", "ak-win");
                    // WinBox(w) supplies the whole inline style for the window box, and nothing
                    // else is added to that attribute.
                    builder.AddAttribute(265, "style", WinBox(w));
                    if (w.ShowName && !string.IsNullOrWhiteSpace(w.Name))
                    {
                        builder.OpenElement(266, "div");
                        builder.AddAttribute(267, "class", "ak-win-ad");
                        // The name bar colours are inserted into the CSS exactly as stored, in the
                        // same way as the tag colours in the row list.
                        builder.AddAttribute(268, "style", "background:" + w.NameBarColor + ";color:" + w.NameColor);
                        builder.AddContent(269, w.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            // The boxes come after the windows in the DOM, so at equal stacking they paint over
            // them where they overlap.
            foreach (var k in Kutular(satir))
            {
                builder.OpenElement(270, "div");
                // Boxes with Taslak set get the extra taslak class. Otherwise the class string
                // keeps a harmless trailing space.
                builder.AddAttribute(271, "class", "ak-kutu " + (k.Taslak ? "taslak" : ""));
                // Konum forms the start of the style attribute, so it must be CSS declarations.
                // The background and text colour are appended after a semicolon.
                builder.AddAttribute(272, "style", k.Konum + ";background:" + k.Renk + ";color:" + k.Fg);
                builder.OpenElement(273, "div");
                builder.AddAttribute(274, "class", "ak-kutu-tag");
                // Each box always shows Tag and Satir1. Satir2 adds a third line only when it
                // holds non-blank text.
                builder.AddContent(275, k.Tag);
                builder.CloseElement();
                builder.OpenElement(277, "div");
                builder.AddAttribute(278, "class", "ak-kutu-t1");
                builder.AddContent(279, k.Satir1);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(k.Satir2))
                {
                    builder.OpenElement(280, "div");
                    builder.AddAttribute(281, "class", "ak-kutu-t2");
                    builder.AddContent(282, k.Satir2);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // The empty-preview message needs both no boxes and no scene. A resolved scene whose
            // windows are all hidden still suppresses it, and the area stays blank.
            if (!Kutular(satir).Any() && etkinSahne is null)
            {
                builder.OpenElement(283, "div");
                builder.AddAttribute(284, "class", "ak-onizleme-bos");
                builder.AddContent(285, L.T("akis.onizleme_bos"));
                builder.CloseElement();
            }
            // Closes the preview box. The graphics list header follows outside it, still inside
            // the selected-row branch.
            builder.CloseElement();

            // Seçili satırın grafikleri — tıkla, forma yükler.
            builder.OpenElement(286, "div");
            // The header pairs the graphics label with the new-graphic button, which the flex
            // spacer pushes to the right.
            builder.AddAttribute(287, "style", "display:flex;align-items:center;gap:8px;margin-top:6px");
            builder.OpenElement(288, "span");
            builder.AddAttribute(289, "class", "ak-lbl");
            builder.AddContent(290, L.T("akis.satir_grafikleri"));
            builder.CloseElement();
            builder.AddMarkupContent(291, "<span style=\"flex:1\"></span>");
            builder.OpenElement(292, "button");
            builder.AddAttribute(293, "class", "ak-btn pri");
            // New graphic uses the same FormuKapat handler as the cancel button in the form
            // footer. The form header chooses between its new and edit titles from formElemanId.
            builder.AddAttribute(294, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FormuKapat));
            builder.AddContent(295, L.T("akis.yeni_grafik"));
            builder.CloseElement();
            builder.CloseElement();
            // Entries are numbered from 1. The one whose Id equals formElemanId is marked as the
            // graphic currently loaded into the form.
            foreach (var (el, n) in Elemanlar(satir.Id).Select((x, i) => (x, i)))
            {
                // The catalog lookup is repeated for each graphic, with the same fallback colours
                // as the row tags in the left column when Find returns null.
                var so = SceneObjectCatalog.Find(el.Kind);
                builder.OpenElement(296, "div");
                // The sel class goes on the entry whose Id equals formElemanId. With no graphic
                // loaded, formElemanId has no value and no entry matches.
                builder.AddAttribute(297, "class", "ak-el " + (formElemanId == el.Id ? "sel" : ""));
                // ElemanSec receives the element object. After it runs, the form header and the
                // save text switch to edit mode if formElemanId now has a value.
                builder.AddAttribute(298, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ElemanSec(el)));
                // Keyed by element Id, like the row list. After the arrows reorder the graphics,
                // each DOM node and its click handler stay paired with the same graphic.
                builder.SetKey(el.Id);
                builder.OpenElement(299, "span");
                builder.AddAttribute(300, "class", "ak-item-no");
                // Numbering restarts at 1 for each selected row and follows the order in which
                // Elemanlar returns the graphics.
                builder.AddContent(301, n + 1);
                builder.CloseElement();
                builder.OpenElement(303, "span");
                builder.AddAttribute(304, "class", "ak-tag");
                builder.AddAttribute(305, "style", "background:" + (so?.Color ?? "#262e42") + ";color:" + (so?.Fg ?? "#fff"));
                builder.AddContent(306, RundownData.ElemanAdi(el.Kind, L));
                builder.CloseElement();
                builder.OpenElement(308, "span");
                builder.AddAttribute(309, "class", "ak-el-ozet");
                builder.AddContent(310, RundownData.Summary(el.Kind, el.DataJson, L));
                builder.CloseElement();
                builder.OpenElement(312, "div");
                builder.AddAttribute(313, "class", "ak-mini");
                // Stops arrow clicks before they reach the entry's click handler. Otherwise the
                // graphic would load into the form while it is being moved.
                builder.AddEventStopPropagationAttribute(314, "onclick", true);
                builder.OpenElement(315, "button");
                // GrafikTasi takes the element and a step, -1 here and +1 on the down arrow, in
                // the same way SatirTasi does for rows.
                builder.AddAttribute(316, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GrafikTasi(el, -1)));
                // With three graphics, n runs 0, 1, 2. The first has only its down arrow enabled,
                // the last only its up arrow, and the middle one both.
                builder.AddAttribute(317, "disabled", n == 0);
                builder.AddAttribute(318, "title", L.T("ortak.yukari"));
                builder.AddMarkupContent(319, "▲");
                builder.CloseElement();
                builder.OpenElement(321, "button");
                builder.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GrafikTasi(el, +1)));
                // The down arrow is disabled on the last graphic of the selected row.
                builder.AddAttribute(323, "disabled", n == Elemanlar(satir.Id).Count - 1);
                builder.AddAttribute(324, "title", L.T("ortak.asagi"));
                builder.AddMarkupContent(325, "▼");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(327, "button");
                builder.AddAttribute(328, "class", "ak-btn dan");
                // GrafikSil receives the element object and runs on one click. Nothing here asks
                // for confirmation.
                builder.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GrafikSil(el)));
                // This delete button sits outside the ak-mini box, which closed just above, so it
                // needs its own stop. Without it a delete click would also run ElemanSec on the
                // graphic being removed.
                builder.AddEventStopPropagationAttribute(330, "onclick", true);
                builder.AddContent(331, L.T("ortak.sil"));
                builder.CloseElement();
                // Closes the graphic entry. The key set on it applies to this div.
                builder.CloseElement();
            }
            // Elemanlar is called once more for the empty check after the loop. The hint shows
            // only when the selected row has no graphics.
            if (Elemanlar(satir.Id).Count == 0)
            {
                builder.OpenElement(332, "p");
                builder.AddAttribute(333, "class", "ak-note");
                builder.AddContent(334, new MarkupString(L.T("akis.satir_grafik_yok")));
                builder.CloseElement();
            }
        }
        // Closes the scroll area and then the middle column. The right column follows as their
        // sibling inside the body.
        builder.CloseElement();
        builder.CloseElement();

        // SAĞ — form
        builder.OpenElement(336, "div");
        // The right column holds the graphic form. Its header text depends only on formElemanId,
        // so the header renders even when no row is selected.
        builder.AddAttribute(337, "class", "ak-col ak-col-form");
        builder.OpenElement(338, "div");
        builder.AddAttribute(339, "class", "ak-head");
        builder.OpenElement(340, "span");
        // A formElemanId without a value means saving adds a new graphic. With a value, saving
        // edits that graphic. The same test sets the save button text and decides whether cancel
        // is shown.
        builder.AddContent(341, !formElemanId.HasValue ? L.T("akis.form_yeni") : L.T("akis.form_duzenle"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(343, "div");
        builder.AddAttribute(344, "class", "ak-scroll");
        // The form needs a selected row, because a new graphic is added to that row.
        if (SelSatir is null)
        {
            builder.OpenElement(345, "p");
            builder.AddAttribute(346, "class", "ak-note");
            builder.AddContent(347, L.T("akis.once_satir_sec"));
            builder.CloseElement();
        }
        else
        {
            // Each form field is an ak-alan block with a caption span and one control. The kind
            // picker is the first of them.
            builder.OpenElement(348, "div");
            builder.AddAttribute(349, "class", "ak-alan");
            builder.OpenElement(350, "span");
            builder.AddContent(351, L.T("akis.nesne"));
            builder.CloseElement();
            builder.OpenElement(353, "select");
            // formKind fills the select's value. An empty formKind lines up with the placeholder
            // option's empty value.
            builder.AddAttribute(354, "value", BindConverter.FormatValue(formKind));
            // formKind is assigned before KindDegisti runs, so the handler sees the new kind. The
            // first option carries an empty value. Picking it leaves formKind empty, which hides
            // every field below and disables the save button.
            builder.AddAttribute(355, "onchange", EventCallback.Factory.CreateBinder(this, (string? v) => { formKind = v!; KindDegisti(); }, formKind));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(356, "option");
            builder.AddAttribute(357, "value");
            builder.AddContent(358, L.T("akis.nesne_sec"));
            builder.CloseElement();
            // Kinds appear in the order of RundownData.ElementKinds, and NesneAdi supplies each
            // label.
            foreach (var k in RundownData.ElementKinds)
            {
                builder.OpenElement(359, "option");
                builder.AddAttribute(360, "value", k);
                // Each option's label comes from NesneAdi(k), the same function the info note
                // below uses for the chosen kind.
                builder.AddContent(361, NesneAdi(k));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // An empty or null formKind shows only this markup hint, and no kind-specific field is
            // rendered.
            if (string.IsNullOrEmpty(formKind))
            {
                builder.OpenElement(362, "p");
                builder.AddAttribute(363, "class", "ak-note");
                builder.AddContent(364, new MarkupString(L.T("akis.nesne_sec_metin")));
                builder.CloseElement();
            }
            else
            {
                // Once a kind is chosen, a one-line note names it above its fields.
                builder.OpenElement(365, "p");
                builder.AddAttribute(366, "class", "ak-note");
                builder.AddAttribute(367, "style", "margin:0");
                builder.AddContent(368, L.T("akis.nesne_bilgi", NesneAdi(formKind)));
                builder.CloseElement();
                // Each case binds only the fields its kind uses, all into the one shared form
                // object. Text boxes bind on input, so form follows every keystroke, but nothing
                // is stored until GrafikKaydet. Several kinds share properties: Title serves
                // Kusak, Cagri, the Reklam break and GeriSayim; Text serves Ticker, Siradaki,
                // Kulak, Alinti and Olay; Style serves Kusak, Cagri and Kulak with different
                // option sets. A value left by another kind that matches none of a select's
                // options leaves that select showing no match. A kind listed in ElementKinds with
                // no case here shows only the info note.
                switch (formKind)
                {
                    // Kusak stores Style as "breaking", "normal" or "sade" and Layout as "left" or
                    // "full".
                    case "Kusak":
                        // Every case uses its own sequence numbers. Switching formKind therefore
                        // makes the diff remove the old kind's inputs and insert new ones, and
                        // values survive only in form, not in the DOM.
                        builder.OpenElement(369, "div");
                        builder.AddAttribute(370, "class", "ak-alan");
                        builder.OpenElement(371, "span");
                        builder.AddContent(372, L.T("akis.alan.baslik"));
                        builder.CloseElement();
                        builder.OpenElement(373, "input");
                        // The placeholders inside the kind fields are fixed literals passed
                        // straight to the attribute, not L.T keys. They read the same in every
                        // language.
                        builder.AddAttribute(374, "placeholder", "SON DAKİKA");
                        builder.AddAttribute(375, "value", BindConverter.FormatValue(form.Title));
                        builder.AddAttribute(376, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Title = v!, form.Title));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(378, "div");
                        builder.AddAttribute(379, "class", "ak-alan");
                        builder.OpenElement(380, "span");
                        builder.AddContent(381, L.T("akis.alan.alt_satir"));
                        builder.CloseElement();
                        builder.OpenElement(382, "input");
                        builder.AddAttribute(383, "placeholder", L.T("akis.opt.isteg_bagli"));
                        // Subtitle is shared with Cagri, with the Reklam break fields and with the
                        // Olay free-text branch, each showing a different placeholder.
                        builder.AddAttribute(384, "value", BindConverter.FormatValue(form.Subtitle));
                        builder.AddAttribute(385, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Subtitle = v!, form.Subtitle));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(387, "div");
                        // The ak-alan-sira wrapper groups the Style and Layout selects in one
                        // container.
                        builder.AddAttribute(388, "class", "ak-alan-sira");
                        builder.OpenElement(389, "div");
                        builder.AddAttribute(390, "class", "ak-alan");
                        builder.OpenElement(391, "span");
                        builder.AddContent(392, L.T("akis.alan.tip"));
                        builder.CloseElement();
                        builder.OpenElement(393, "select");
                        // The stored Style is the option's value, not its label. Changing a
                        // label's translation therefore leaves stored values unchanged.
                        builder.AddAttribute(394, "value", BindConverter.FormatValue(form.Style));
                        builder.AddAttribute(395, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Style = v!, form.Style));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(396, "option");
                        builder.AddAttribute(397, "value", "breaking");
                        builder.AddContent(398, L.T("akis.opt.son_dakika"));
                        builder.CloseElement();
                        builder.OpenElement(399, "option");
                        builder.AddAttribute(400, "value", "normal");
                        builder.AddContent(401, L.T("akis.opt.normal"));
                        builder.CloseElement();
                        builder.OpenElement(402, "option");
                        builder.AddAttribute(403, "value", "sade");
                        builder.AddContent(404, L.T("akis.opt.sade"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(406, "div");
                        builder.AddAttribute(407, "class", "ak-alan");
                        builder.OpenElement(408, "span");
                        builder.AddContent(409, L.T("akis.alan.genislik"));
                        builder.CloseElement();
                        builder.OpenElement(410, "select");
                        // Layout is shared with Reklam, which uses "bant" and "tam" instead. A
                        // value carried over from one kind matches no option in the other.
                        builder.AddAttribute(411, "value", BindConverter.FormatValue(form.Layout));
                        builder.AddAttribute(412, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Layout = v!, form.Layout));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(413, "option");
                        builder.AddAttribute(414, "value", "left");
                        builder.AddContent(415, L.T("akis.opt.sol_serit"));
                        builder.CloseElement();
                        builder.OpenElement(416, "option");
                        builder.AddAttribute(417, "value", "full");
                        builder.AddContent(418, L.T("akis.opt.tam_genislik"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        // Each case closes every element it opened before its break. Whichever
                        // kind ran, the builder ends up back inside the scroll area.
                        break;
                    // Isimlik binds Name, Unvan and Variant. form.Name belongs to the graphic and
                    // is separate from the row Name edited in the middle column.
                    case "Isimlik":
                        builder.OpenElement(419, "div");
                        builder.AddAttribute(420, "class", "ak-alan");
                        builder.OpenElement(421, "span");
                        builder.AddContent(422, L.T("akis.alan.ad"));
                        builder.CloseElement();
                        builder.OpenElement(423, "input");
                        builder.AddAttribute(424, "placeholder", "AHMET YILMAZ");
                        builder.AddAttribute(425, "value", BindConverter.FormatValue(form.Name));
                        builder.AddAttribute(426, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Name = v!, form.Name));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(428, "div");
                        builder.AddAttribute(429, "class", "ak-alan");
                        builder.OpenElement(430, "span");
                        builder.AddContent(431, L.T("akis.alan.unvan"));
                        builder.CloseElement();
                        builder.OpenElement(432, "input");
                        builder.AddAttribute(433, "placeholder", "Konuk");
                        builder.AddAttribute(434, "value", BindConverter.FormatValue(form.Unvan));
                        builder.AddAttribute(435, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Unvan = v!, form.Unvan));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(437, "div");
                        builder.AddAttribute(438, "class", "ak-alan");
                        builder.OpenElement(439, "span");
                        builder.AddContent(440, L.T("akis.alan.tasarim"));
                        builder.CloseElement();
                        builder.OpenElement(441, "select");
                        // Variant takes blok, serit or cizgi, and no other kind in this form
                        // writes Variant.
                        builder.AddAttribute(442, "value", BindConverter.FormatValue(form.Variant));
                        builder.AddAttribute(443, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Variant = v!, form.Variant));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(444, "option");
                        builder.AddAttribute(445, "value", "blok");
                        builder.AddContent(446, L.T("akis.opt.blok"));
                        builder.CloseElement();
                        builder.OpenElement(447, "option");
                        builder.AddAttribute(448, "value", "serit");
                        builder.AddContent(449, L.T("akis.opt.serit"));
                        builder.CloseElement();
                        builder.OpenElement(450, "option");
                        builder.AddAttribute(451, "value", "cizgi");
                        builder.AddContent(452, L.T("akis.opt.cizgi"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Ticker has a single field, bound to form.Text.
                    case "Ticker":
                        builder.OpenElement(453, "div");
                        builder.AddAttribute(454, "class", "ak-alan");
                        builder.OpenElement(455, "span");
                        builder.AddContent(456, L.T("akis.alan.metin"));
                        builder.CloseElement();
                        builder.OpenElement(457, "input");
                        builder.AddAttribute(458, "placeholder", "Alt bantta akacak metin");
                        builder.AddAttribute(459, "value", BindConverter.FormatValue(form.Text));
                        builder.AddAttribute(460, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Text = v!, form.Text));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Siradaki also binds form.Text. Only the placeholder differs from Ticker's
                    // field.
                    case "Siradaki":
                        builder.OpenElement(461, "div");
                        builder.AddAttribute(462, "class", "ak-alan");
                        builder.OpenElement(463, "span");
                        builder.AddContent(464, L.T("akis.alan.metin"));
                        builder.CloseElement();
                        builder.OpenElement(465, "input");
                        builder.AddAttribute(466, "placeholder", "Reklamdan sonra: canlı bağlantı");
                        builder.AddAttribute(467, "value", BindConverter.FormatValue(form.Text));
                        builder.AddAttribute(468, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Text = v!, form.Text));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Cagri puts icon and title in one row, then the subtitle, then colour and
                    // duration in a second row.
                    case "Cagri":
                        builder.OpenElement(469, "div");
                        builder.AddAttribute(470, "class", "ak-alan-sira");
                        builder.OpenElement(471, "div");
                        builder.AddAttribute(472, "class", "ak-alan");
                        builder.AddAttribute(473, "style", "max-width:88px");
                        builder.OpenElement(474, "span");
                        builder.AddContent(475, L.T("akis.alan.simge"));
                        builder.CloseElement();
                        builder.OpenElement(476, "input");
                        builder.AddAttribute(477, "placeholder", "🔔");
                        // Icon is free text. The emoji placeholder shows the kind of content
                        // expected, but any text is stored.
                        builder.AddAttribute(478, "value", BindConverter.FormatValue(form.Icon));
                        builder.AddAttribute(479, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Icon = v!, form.Icon));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(481, "div");
                        builder.AddAttribute(482, "class", "ak-alan");
                        builder.OpenElement(483, "span");
                        builder.AddContent(484, L.T("akis.alan.baslik"));
                        builder.CloseElement();
                        builder.OpenElement(485, "input");
                        builder.AddAttribute(486, "placeholder", "ABONE OL");
                        builder.AddAttribute(487, "value", BindConverter.FormatValue(form.Title));
                        builder.AddAttribute(488, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Title = v!, form.Title));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(490, "div");
                        builder.AddAttribute(491, "class", "ak-alan");
                        builder.OpenElement(492, "span");
                        builder.AddContent(493, L.T("akis.alan.alt_satir"));
                        builder.CloseElement();
                        builder.OpenElement(494, "input");
                        builder.AddAttribute(495, "placeholder", "kanala destek ol");
                        builder.AddAttribute(496, "value", BindConverter.FormatValue(form.Subtitle));
                        builder.AddAttribute(497, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Subtitle = v!, form.Subtitle));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(499, "div");
                        builder.AddAttribute(500, "class", "ak-alan-sira");
                        builder.OpenElement(501, "div");
                        builder.AddAttribute(502, "class", "ak-alan");
                        builder.OpenElement(503, "span");
                        builder.AddContent(504, L.T("akis.alan.renk"));
                        builder.CloseElement();
                        builder.OpenElement(505, "select");
                        // For Cagri, Style holds the colour choice. Its option labels come from
                        // hazirlik keys.
                        builder.AddAttribute(506, "value", BindConverter.FormatValue(form.Style));
                        builder.AddAttribute(507, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Style = v!, form.Style));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(508, "option");
                        builder.AddAttribute(509, "value", "abone");
                        builder.AddContent(510, L.T("hazirlik.renk_kirmizi"));
                        builder.CloseElement();
                        builder.OpenElement(511, "option");
                        builder.AddAttribute(512, "value", "begen");
                        builder.AddContent(513, L.T("hazirlik.renk_mavi"));
                        builder.CloseElement();
                        builder.OpenElement(514, "option");
                        builder.AddAttribute(515, "value", "takip");
                        builder.AddContent(516, L.T("hazirlik.renk_mor"));
                        builder.CloseElement();
                        builder.OpenElement(517, "option");
                        builder.AddAttribute(518, "value", "bilgi");
                        builder.AddContent(519, L.T("hazirlik.renk_tema"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(521, "div");
                        builder.AddAttribute(522, "class", "ak-alan");
                        builder.OpenElement(523, "span");
                        builder.AddContent(524, L.T("akis.alan.sure_sn"));
                        builder.CloseElement();
                        builder.OpenElement(525, "input");
                        builder.AddAttribute(526, "type", "number");
                        // The 3..20 second range exists only on the browser control. DurationSec
                        // is also the on-screen time for Olay, which allows 2..30.
                        builder.AddAttribute(527, "min", "3");
                        builder.AddAttribute(528, "max", "20");
                        builder.AddAttribute(529, "value", BindConverter.FormatValue(form.DurationSec, CultureInfo.InvariantCulture));
                        // Unlike the row duration in the middle column, this binder only sets
                        // form.DurationSec. Nothing is saved until GrafikKaydet.
                        builder.AddAttribute(530, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.DurationSec = v, form.DurationSec, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Reklam shows one Layout select and then one of two field sets, chosen by
                    // form.Layout.
                    case "Reklam":
                        builder.OpenElement(531, "div");
                        builder.AddAttribute(532, "class", "ak-alan");
                        builder.OpenElement(533, "span");
                        builder.AddContent(534, L.T("akis.alan.duzen"));
                        builder.CloseElement();
                        builder.OpenElement(535, "select");
                        // The binder sets form.Layout before the render that follows the event, so
                        // the sponsor and break field sets switch as soon as a new option is
                        // picked.
                        builder.AddAttribute(536, "value", BindConverter.FormatValue(form.Layout));
                        builder.AddAttribute(537, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Layout = v!, form.Layout));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(538, "option");
                        builder.AddAttribute(539, "value", "bant");
                        builder.AddContent(540, L.T("akis.opt.bant"));
                        builder.CloseElement();
                        builder.OpenElement(541, "option");
                        builder.AddAttribute(542, "value", "tam");
                        builder.AddContent(543, L.T("akis.opt.mola"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        // Only the exact value "bant" shows the sponsor fields. Any other Layout,
                        // including "tam" or a value matching neither option, shows the break
                        // fields.
                        if (form.Layout == "bant")
                        {
                            builder.OpenElement(544, "div");
                            builder.AddAttribute(545, "class", "ak-alan-sira");
                            builder.OpenElement(546, "div");
                            builder.AddAttribute(547, "class", "ak-alan");
                            builder.OpenElement(548, "span");
                            builder.AddContent(549, L.T("akis.alan.sponsor_id"));
                            builder.CloseElement();
                            builder.OpenElement(550, "input");
                            // SponsorIds is kept as the raw text typed; the placeholder shows a
                            // comma-separated form.
                            builder.AddAttribute(551, "placeholder", "1,3");
                            builder.AddAttribute(552, "value", BindConverter.FormatValue(form.SponsorIds));
                            builder.AddAttribute(553, "oninput", EventCallback.Factory.CreateBinder(this, v => form.SponsorIds = v!, form.SponsorIds));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(555, "div");
                            builder.AddAttribute(556, "class", "ak-alan");
                            builder.AddAttribute(557, "style", "max-width:120px");
                            builder.OpenElement(558, "span");
                            builder.AddContent(559, L.T("akis.alan.dongu_sn"));
                            builder.CloseElement();
                            builder.OpenElement(560, "input");
                            builder.AddAttribute(561, "type", "number");
                            // The rotation range of 3..120 seconds exists only on the browser
                            // control.
                            builder.AddAttribute(562, "min", "3");
                            builder.AddAttribute(563, "max", "120");
                            builder.AddAttribute(564, "value", BindConverter.FormatValue(form.RotateSec, CultureInfo.InvariantCulture));
                            // RotateSec is parsed as an int with the invariant culture. This is
                            // the only field among the kinds here that writes RotateSec.
                            builder.AddAttribute(565, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.RotateSec = v, form.RotateSec, CultureInfo.InvariantCulture));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(567, "span");
                            builder.AddAttribute(568, "class", "ak-note");
                            builder.AddAttribute(569, "style", "margin-top:2px");
                            // This note is added as plain text and is escaped, unlike the notes
                            // wrapped in MarkupString.
                            builder.AddContent(570, L.T("akis.reklam_metin"));
                            builder.CloseElement();
                        }
                        else
                        {
                            // The break set binds Label, Title, Subtitle and Minutes. Label is
                            // written by no other field in this form.
                            builder.OpenElement(571, "div");
                            builder.AddAttribute(572, "class", "ak-alan-sira");
                            builder.OpenElement(573, "div");
                            builder.AddAttribute(574, "class", "ak-alan");
                            builder.AddAttribute(575, "style", "max-width:140px");
                            builder.OpenElement(576, "span");
                            builder.AddContent(577, L.T("akis.alan.etiket"));
                            builder.CloseElement();
                            builder.OpenElement(578, "input");
                            builder.AddAttribute(579, "placeholder", "MOLA");
                            builder.AddAttribute(580, "value", BindConverter.FormatValue(form.Label));
                            builder.AddAttribute(581, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Label = v!, form.Label));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(583, "div");
                            builder.AddAttribute(584, "class", "ak-alan");
                            builder.OpenElement(585, "span");
                            builder.AddContent(586, L.T("akis.alan.baslik"));
                            builder.CloseElement();
                            builder.OpenElement(587, "input");
                            builder.AddAttribute(588, "placeholder", "HEMEN DÖNÜYORUZ");
                            builder.AddAttribute(589, "value", BindConverter.FormatValue(form.Title));
                            builder.AddAttribute(590, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Title = v!, form.Title));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(592, "div");
                            builder.AddAttribute(593, "class", "ak-alan");
                            builder.OpenElement(594, "span");
                            builder.AddContent(595, L.T("akis.alan.alt_satir"));
                            builder.CloseElement();
                            builder.OpenElement(596, "input");
                            builder.AddAttribute(597, "placeholder", "Birazdan devam ediyoruz");
                            builder.AddAttribute(598, "value", BindConverter.FormatValue(form.Subtitle));
                            builder.AddAttribute(599, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Subtitle = v!, form.Subtitle));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(601, "div");
                            builder.AddAttribute(602, "class", "ak-alan");
                            builder.OpenElement(603, "span");
                            builder.AddContent(604, L.T("akis.alan.geri_sayim_dk"));
                            builder.CloseElement();
                            builder.OpenElement(605, "input");
                            builder.AddAttribute(606, "type", "number");
                            // Minutes also holds the GeriSayim length, where the browser range is
                            // 1..180 instead of 0..60.
                            builder.AddAttribute(607, "min", "0");
                            builder.AddAttribute(608, "max", "60");
                            builder.AddAttribute(609, "value", BindConverter.FormatValue(form.Minutes, CultureInfo.InvariantCulture));
                            // Minutes is parsed as an int with the invariant culture and is only
                            // set on form, with no save.
                            builder.AddAttribute(610, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.Minutes = v, form.Minutes, CultureInfo.InvariantCulture));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        break;
                    // Kulak binds Text as the badge text, plus the Style and Corner selects.
                    case "Kulak":
                        builder.OpenElement(611, "div");
                        builder.AddAttribute(612, "class", "ak-alan");
                        builder.OpenElement(613, "span");
                        builder.AddContent(614, L.T("akis.alan.rozet_metni"));
                        builder.CloseElement();
                        builder.OpenElement(615, "input");
                        builder.AddAttribute(616, "placeholder", "CANLI");
                        builder.AddAttribute(617, "value", BindConverter.FormatValue(form.Text));
                        builder.AddAttribute(618, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Text = v!, form.Text));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(620, "div");
                        builder.AddAttribute(621, "class", "ak-alan-sira");
                        builder.OpenElement(622, "div");
                        builder.AddAttribute(623, "class", "ak-alan");
                        builder.OpenElement(624, "span");
                        builder.AddContent(625, L.T("akis.alan.tip"));
                        builder.CloseElement();
                        builder.OpenElement(626, "select");
                        builder.AddAttribute(627, "value", BindConverter.FormatValue(form.Style));
                        builder.AddAttribute(628, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Style = v!, form.Style));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(629, "option");
                        builder.AddAttribute(630, "value", "live");
                        builder.AddContent(631, L.T("akis.opt.canli"));
                        builder.CloseElement();
                        builder.OpenElement(632, "option");
                        builder.AddAttribute(633, "value", "info");
                        builder.AddContent(634, L.T("akis.opt.bilgi"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(636, "div");
                        builder.AddAttribute(637, "class", "ak-alan");
                        builder.OpenElement(638, "span");
                        builder.AddContent(639, L.T("akis.alan.kose"));
                        builder.CloseElement();
                        builder.OpenElement(640, "select");
                        builder.AddAttribute(641, "value", BindConverter.FormatValue(form.Corner));
                        builder.AddAttribute(642, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Corner = v!, form.Corner));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(643, "option");
                        // Kulak offers only the two top corners, while Saat below offers all four.
                        // Both write the same Corner property.
                        builder.AddAttribute(644, "value", "tr");
                        builder.AddContent(645, L.T("akis.opt.sag_ust"));
                        builder.CloseElement();
                        builder.OpenElement(646, "option");
                        builder.AddAttribute(647, "value", "tl");
                        builder.AddContent(648, L.T("akis.opt.sol_ust"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Saat binds Corner and two checkboxes, and it has no text fields.
                    case "Saat":
                        builder.OpenElement(649, "div");
                        builder.AddAttribute(650, "class", "ak-alan");
                        builder.OpenElement(651, "span");
                        builder.AddContent(652, L.T("akis.alan.kose"));
                        builder.CloseElement();
                        builder.OpenElement(653, "select");
                        builder.AddAttribute(654, "value", BindConverter.FormatValue(form.Corner));
                        builder.AddAttribute(655, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Corner = v!, form.Corner));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(656, "option");
                        builder.AddAttribute(657, "value", "br");
                        builder.AddContent(658, L.T("akis.opt.sag_alt"));
                        builder.CloseElement();
                        builder.OpenElement(659, "option");
                        builder.AddAttribute(660, "value", "bl");
                        builder.AddContent(661, L.T("akis.opt.sol_alt"));
                        builder.CloseElement();
                        builder.OpenElement(662, "option");
                        builder.AddAttribute(663, "value", "tr");
                        builder.AddContent(664, L.T("akis.opt.sag_ust"));
                        builder.CloseElement();
                        builder.OpenElement(665, "option");
                        builder.AddAttribute(666, "value", "tl");
                        builder.AddContent(667, L.T("akis.opt.sol_ust"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(669, "label");
                        builder.AddAttribute(670, "style", "display:flex;align-items:center;gap:6px;font-size:13px;color:var(--text2);cursor:pointer");
                        builder.OpenElement(671, "input");
                        builder.AddAttribute(672, "type", "checkbox");
                        // FormatValue keeps a bool as a bool, so the checked attribute is present
                        // only while ShowSeconds is true.
                        builder.AddAttribute(673, "checked", BindConverter.FormatValue(form.ShowSeconds));
                        builder.AddAttribute(674, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => form.ShowSeconds = v, form.ShowSeconds));
                        builder.SetUpdatesAttributeName("checked");
                        builder.CloseElement();
                        builder.AddContent(675, " ");
                        builder.AddContent(676, L.T("akis.saniye_goster"));
                        builder.CloseElement();
                        builder.OpenElement(678, "label");
                        builder.AddAttribute(679, "style", "display:flex;align-items:center;gap:6px;font-size:13px;color:var(--text2);cursor:pointer");
                        builder.OpenElement(680, "input");
                        builder.AddAttribute(681, "type", "checkbox");
                        builder.AddAttribute(682, "checked", BindConverter.FormatValue(form.ShowDate));
                        // ShowDate is bound the same way as ShowSeconds, through checked, with
                        // SetUpdatesAttributeName naming the same attribute.
                        builder.AddAttribute(683, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => form.ShowDate = v, form.ShowDate));
                        builder.SetUpdatesAttributeName("checked");
                        builder.CloseElement();
                        builder.AddContent(684, " ");
                        builder.AddContent(685, L.T("akis.tarih_goster"));
                        builder.CloseElement();
                        break;
                    // Anket binds Question and four option inputs, which write into form.Options
                    // by fixed index.
                    case "Anket":
                        builder.OpenElement(686, "div");
                        builder.AddAttribute(687, "class", "ak-alan");
                        builder.OpenElement(688, "span");
                        builder.AddContent(689, L.T("akis.alan.soru"));
                        builder.CloseElement();
                        builder.OpenElement(690, "input");
                        builder.AddAttribute(691, "placeholder", "Sizce hangisi?");
                        builder.AddAttribute(692, "value", BindConverter.FormatValue(form.Question));
                        builder.AddAttribute(693, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Question = v!, form.Question));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(695, "div");
                        builder.AddAttribute(696, "class", "ak-alan");
                        builder.OpenElement(697, "span");
                        // L.T receives the option number as an argument. The captions of the four
                        // inputs differ only by that number, from 1 to 4.
                        builder.AddContent(698, L.T("akis.alan.secenek", 1));
                        builder.CloseElement();
                        builder.OpenElement(699, "input");
                        // Options is indexed 0 to 3 directly, so form.Options must already hold at
                        // least four entries whenever an Anket form renders, or rendering throws.
                        // Only the placeholders of the last two mark them as optional.
                        builder.AddAttribute(700, "value", BindConverter.FormatValue(form.Options[0]));
                        // Each binder writes back into the slot it reads. Typing into option 1
                        // replaces form.Options[0] and leaves the other three untouched.
                        builder.AddAttribute(701, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Options[0] = v!, form.Options[0]));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(703, "div");
                        builder.AddAttribute(704, "class", "ak-alan");
                        builder.OpenElement(705, "span");
                        builder.AddContent(706, L.T("akis.alan.secenek", 2));
                        builder.CloseElement();
                        builder.OpenElement(707, "input");
                        builder.AddAttribute(708, "value", BindConverter.FormatValue(form.Options[1]));
                        builder.AddAttribute(709, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Options[1] = v!, form.Options[1]));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(711, "div");
                        builder.AddAttribute(712, "class", "ak-alan");
                        builder.OpenElement(713, "span");
                        builder.AddContent(714, L.T("akis.alan.secenek", 3));
                        builder.CloseElement();
                        builder.OpenElement(715, "input");
                        // Options 3 and 4 have literal placeholders, while options 1 and 2 have
                        // none.
                        builder.AddAttribute(716, "placeholder", "(isteğe bağlı)");
                        builder.AddAttribute(717, "value", BindConverter.FormatValue(form.Options[2]));
                        builder.AddAttribute(718, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Options[2] = v!, form.Options[2]));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(720, "div");
                        builder.AddAttribute(721, "class", "ak-alan");
                        builder.OpenElement(722, "span");
                        builder.AddContent(723, L.T("akis.alan.secenek", 4));
                        builder.CloseElement();
                        builder.OpenElement(724, "input");
                        builder.AddAttribute(725, "placeholder", "(isteğe bağlı)");
                        builder.AddAttribute(726, "value", BindConverter.FormatValue(form.Options[3]));
                        builder.AddAttribute(727, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Options[3] = v!, form.Options[3]));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Alinti binds two text fields, Text and Author.
                    case "Alinti":
                        builder.OpenElement(728, "div");
                        builder.AddAttribute(729, "class", "ak-alan");
                        builder.OpenElement(730, "span");
                        builder.AddContent(731, L.T("akis.alan.mesaj"));
                        builder.CloseElement();
                        builder.OpenElement(732, "input");
                        builder.AddAttribute(733, "placeholder", "İzleyici mesajı");
                        builder.AddAttribute(734, "value", BindConverter.FormatValue(form.Text));
                        builder.AddAttribute(735, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Text = v!, form.Text));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(737, "div");
                        builder.AddAttribute(738, "class", "ak-alan");
                        builder.OpenElement(739, "span");
                        builder.AddContent(740, L.T("akis.alan.kim"));
                        builder.CloseElement();
                        builder.OpenElement(741, "input");
                        builder.AddAttribute(742, "placeholder", "@izleyici");
                        builder.AddAttribute(743, "value", BindConverter.FormatValue(form.Author));
                        builder.AddAttribute(744, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Author = v!, form.Author));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // GeriSayim binds Minutes, Title and DoneText. It shares Minutes with the
                    // countdown in the Reklam break fields.
                    case "GeriSayim":
                        builder.OpenElement(745, "div");
                        builder.AddAttribute(746, "class", "ak-alan-sira");
                        builder.OpenElement(747, "div");
                        builder.AddAttribute(748, "class", "ak-alan");
                        builder.OpenElement(749, "span");
                        builder.AddContent(750, L.T("akis.alan.dakika"));
                        builder.CloseElement();
                        builder.OpenElement(751, "input");
                        builder.AddAttribute(752, "type", "number");
                        builder.AddAttribute(753, "min", "1");
                        builder.AddAttribute(754, "max", "180");
                        builder.AddAttribute(755, "value", BindConverter.FormatValue(form.Minutes, CultureInfo.InvariantCulture));
                        // As with the other number boxes, the 1..180 limits exist only on the
                        // input. The binder sets form.Minutes to whatever int it parses.
                        builder.AddAttribute(756, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.Minutes = v, form.Minutes, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(758, "div");
                        builder.AddAttribute(759, "class", "ak-alan");
                        builder.OpenElement(760, "span");
                        builder.AddContent(761, L.T("akis.alan.baslik"));
                        builder.CloseElement();
                        builder.OpenElement(762, "input");
                        builder.AddAttribute(763, "placeholder", "YAYIN BAŞLIYOR");
                        builder.AddAttribute(764, "value", BindConverter.FormatValue(form.Title));
                        builder.AddAttribute(765, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Title = v!, form.Title));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(767, "div");
                        builder.AddAttribute(768, "class", "ak-alan");
                        builder.OpenElement(769, "span");
                        builder.AddContent(770, L.T("akis.alan.bitis_metni"));
                        builder.CloseElement();
                        builder.OpenElement(771, "input");
                        builder.AddAttribute(772, "placeholder", "BAŞLIYOR!");
                        // DoneText is bound only in this case.
                        builder.AddAttribute(773, "value", BindConverter.FormatValue(form.DoneText));
                        builder.AddAttribute(774, "oninput", EventCallback.Factory.CreateBinder(this, v => form.DoneText = v!, form.DoneText));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    // Skor has one text field, Status, and a markup note. Nothing in this markup
                    // treats a blank Status differently from other text.
                    case "Skor":
                        builder.OpenElement(775, "div");
                        builder.AddAttribute(776, "class", "ak-alan");
                        builder.OpenElement(777, "span");
                        builder.AddContent(778, L.T("akis.alan.durum"));
                        builder.CloseElement();
                        builder.OpenElement(779, "input");
                        builder.AddAttribute(780, "placeholder", "(boş = değiştirme)");
                        builder.AddAttribute(781, "value", BindConverter.FormatValue(form.Status));
                        builder.AddAttribute(782, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Status = v!, form.Status));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(784, "p");
                        builder.AddAttribute(785, "class", "ak-note");
                        builder.AddContent(786, new MarkupString(L.T("akis.skor_metin")));
                        builder.CloseElement();
                        break;
                    // Kadro binds a single int, TeamId, through a select built from takimlar.
                    case "Kadro":
                        builder.OpenElement(787, "div");
                        builder.AddAttribute(788, "class", "ak-alan");
                        builder.OpenElement(789, "span");
                        builder.AddContent(790, L.T("akis.alan.takim"));
                        builder.CloseElement();
                        builder.OpenElement(792, "select");
                        // A TeamId that is neither 0 nor one of the team Ids leaves no option
                        // matching the select.
                        builder.AddAttribute(793, "value", BindConverter.FormatValue(form.TeamId));
                        // TeamId is an int. The "0" option stands for no team, and every other
                        // option carries a team Id.
                        builder.AddAttribute(794, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.TeamId = v, form.TeamId));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(795, "option");
                        builder.AddAttribute(796, "value", "0");
                        builder.AddContent(797, L.T("akis.opt.takim_sec"));
                        builder.CloseElement();
                        // Team options are unkeyed and follow the order of takimlar.
                        foreach (var t in takimlar)
                        {
                            builder.OpenElement(798, "option");
                            builder.AddAttribute(799, "value", t.Id);
                            builder.AddContent(800, t.Name);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                        // With no teams the picker holds only the zero option, and a note links to
                        // /takimlar.
                        if (takimlar.Count == 0)
                        {
                            builder.OpenElement(801, "p");
                            builder.AddAttribute(802, "class", "ak-note");
                            builder.AddContent(803, L.T("akis.kadro_takim_yok"));
                            builder.AddContent(804, " ");
                            // The link is a plain anchor to /takimlar, placed inside a sentence
                            // split across two L.T keys around it.
                            builder.OpenElement(805, "a");
                            builder.AddAttribute(806, "href", "/takimlar");
                            builder.AddAttribute(807, "style", "color:var(--accent-soft)");
                            builder.AddContent(808, L.T("nav.takimlar"));
                            builder.CloseElement();
                            builder.AddContent(809, L.T("akis.kadro_takim_yok2"));
                            builder.CloseElement();
                        }
                        break;
                    // Logo renders a single markup note and binds no field of form.
                    case "Logo":
                        builder.OpenElement(810, "p");
                        builder.AddAttribute(811, "class", "ak-note");
                        // Logo has no fields here, only a note. Save stays enabled, because it
                        // depends only on formKind being set.
                        builder.AddContent(812, new MarkupString(L.T("akis.logo_eski")));
                        builder.CloseElement();
                        break;
                    // Olay binds Type first, and the fields after it depend on that Type.
                    case "Olay":
                        builder.OpenElement(813, "div");
                        builder.AddAttribute(814, "class", "ak-alan");
                        builder.OpenElement(815, "span");
                        builder.AddContent(816, L.T("akis.alan.olay_tipi"));
                        builder.CloseElement();
                        builder.OpenElement(817, "select");
                        // Type takes info, card or sub. Only card and sub are tested by name
                        // below, so info and any other value share the free-text fields.
                        builder.AddAttribute(818, "value", BindConverter.FormatValue(form.Type));
                        builder.AddAttribute(819, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Type = v!, form.Type));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(820, "option");
                        builder.AddAttribute(821, "value", "info");
                        builder.AddContent(822, L.T("akis.opt.duyuru"));
                        builder.CloseElement();
                        builder.OpenElement(823, "option");
                        builder.AddAttribute(824, "value", "card");
                        builder.AddContent(825, L.T("akis.opt.kart"));
                        builder.CloseElement();
                        builder.OpenElement(826, "option");
                        builder.AddAttribute(827, "value", "sub");
                        builder.AddContent(828, L.T("akis.opt.degisiklik"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        // The event type decides the middle fields. "card" shows side, player,
                        // number and card colour; "sub" shows side plus the outgoing and incoming
                        // players; any other value shows text and subtitle. The minute and
                        // on-screen fields after this block apply to every type.
                        if (form.Type == "card")
                        {
                            builder.OpenElement(829, "div");
                            builder.AddAttribute(830, "class", "ak-alan");
                            builder.OpenElement(831, "span");
                            builder.AddContent(832, L.T("akis.alan.taraf"));
                            builder.CloseElement();
                            builder.OpenElement(833, "select");
                            builder.AddAttribute(834, "value", BindConverter.FormatValue(form.Side));
                            // Side is parsed as an int, with 0 for home and 1 for away. The
                            // substitution branch uses the same values.
                            builder.AddAttribute(835, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.Side = v, form.Side));
                            builder.SetUpdatesAttributeName("value");
                            builder.OpenElement(836, "option");
                            builder.AddAttribute(837, "value", "0");
                            builder.AddContent(838, L.T("akis.opt.ev"));
                            builder.CloseElement();
                            builder.OpenElement(839, "option");
                            builder.AddAttribute(840, "value", "1");
                            builder.AddContent(841, L.T("akis.opt.deplasman"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(843, "div");
                            builder.AddAttribute(844, "class", "ak-alan-sira");
                            builder.OpenElement(845, "div");
                            builder.AddAttribute(846, "class", "ak-alan");
                            builder.OpenElement(847, "span");
                            builder.AddContent(848, L.T("akis.alan.oyuncu"));
                            builder.CloseElement();
                            builder.OpenElement(849, "input");
                            // Player and Number are plain text boxes. Number is not parsed as a
                            // number.
                            builder.AddAttribute(850, "value", BindConverter.FormatValue(form.Player));
                            builder.AddAttribute(851, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Player = v!, form.Player));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(853, "div");
                            builder.AddAttribute(854, "class", "ak-alan");
                            builder.AddAttribute(855, "style", "flex:0 0 80px");
                            builder.OpenElement(856, "span");
                            builder.AddContent(857, L.T("akis.alan.no"));
                            builder.CloseElement();
                            builder.OpenElement(858, "input");
                            builder.AddAttribute(859, "value", BindConverter.FormatValue(form.Number));
                            builder.AddAttribute(860, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Number = v!, form.Number));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(862, "div");
                            builder.AddAttribute(863, "class", "ak-alan");
                            builder.OpenElement(864, "span");
                            builder.AddContent(865, L.T("akis.alan.kart"));
                            builder.CloseElement();
                            builder.OpenElement(866, "select");
                            // The card colour ("yellow" or "red") is stored in Text, the property
                            // the other event types use for free text, so the value carries across
                            // when the type changes.
                            builder.AddAttribute(867, "value", BindConverter.FormatValue(form.Text));
                            builder.AddAttribute(868, "onchange", EventCallback.Factory.CreateBinder(this, v => form.Text = v!, form.Text));
                            builder.SetUpdatesAttributeName("value");
                            builder.OpenElement(869, "option");
                            builder.AddAttribute(870, "value", "yellow");
                            builder.AddContent(871, L.T("akis.opt.sari"));
                            builder.CloseElement();
                            builder.OpenElement(872, "option");
                            builder.AddAttribute(873, "value", "red");
                            builder.AddContent(874, L.T("akis.opt.kirmizi"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        else if (form.Type == "sub")
                        {
                            // The substitution branch binds Side again with the same 0 and 1
                            // values, followed by the outgoing and incoming players and their
                            // numbers.
                            builder.OpenElement(875, "div");
                            builder.AddAttribute(876, "class", "ak-alan");
                            builder.OpenElement(877, "span");
                            builder.AddContent(878, L.T("akis.alan.taraf"));
                            builder.CloseElement();
                            builder.OpenElement(879, "select");
                            builder.AddAttribute(880, "value", BindConverter.FormatValue(form.Side));
                            builder.AddAttribute(881, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.Side = v, form.Side));
                            builder.SetUpdatesAttributeName("value");
                            builder.OpenElement(882, "option");
                            builder.AddAttribute(883, "value", "0");
                            // These two option labels are literals, while the card branch gets its
                            // side labels from L.T. The stored values 0 and 1 are the same in both
                            // branches.
                            builder.AddContent(884, "Ev");
                            builder.CloseElement();
                            builder.OpenElement(885, "option");
                            builder.AddAttribute(886, "value", "1");
                            builder.AddContent(887, "Deplasman");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(889, "div");
                            builder.AddAttribute(890, "class", "ak-alan-sira");
                            builder.OpenElement(891, "div");
                            builder.AddAttribute(892, "class", "ak-alan");
                            builder.OpenElement(893, "span");
                            builder.AddContent(894, L.T("akis.alan.cikan"));
                            builder.CloseElement();
                            builder.OpenElement(895, "input");
                            // PlayerOut and NumberOut are bound only in this branch, as are
                            // PlayerIn and NumberIn below.
                            builder.AddAttribute(896, "value", BindConverter.FormatValue(form.PlayerOut));
                            builder.AddAttribute(897, "oninput", EventCallback.Factory.CreateBinder(this, v => form.PlayerOut = v!, form.PlayerOut));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(899, "div");
                            builder.AddAttribute(900, "class", "ak-alan");
                            builder.AddAttribute(901, "style", "flex:0 0 70px");
                            builder.OpenElement(902, "span");
                            builder.AddContent(903, L.T("akis.alan.no"));
                            builder.CloseElement();
                            builder.OpenElement(904, "input");
                            builder.AddAttribute(905, "value", BindConverter.FormatValue(form.NumberOut));
                            builder.AddAttribute(906, "oninput", EventCallback.Factory.CreateBinder(this, v => form.NumberOut = v!, form.NumberOut));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(908, "div");
                            builder.AddAttribute(909, "class", "ak-alan-sira");
                            builder.OpenElement(910, "div");
                            builder.AddAttribute(911, "class", "ak-alan");
                            builder.OpenElement(912, "span");
                            builder.AddContent(913, L.T("akis.alan.giren"));
                            builder.CloseElement();
                            builder.OpenElement(914, "input");
                            builder.AddAttribute(915, "value", BindConverter.FormatValue(form.PlayerIn));
                            builder.AddAttribute(916, "oninput", EventCallback.Factory.CreateBinder(this, v => form.PlayerIn = v!, form.PlayerIn));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(918, "div");
                            builder.AddAttribute(919, "class", "ak-alan");
                            builder.AddAttribute(920, "style", "flex:0 0 70px");
                            builder.OpenElement(921, "span");
                            builder.AddContent(922, L.T("akis.alan.no"));
                            builder.CloseElement();
                            builder.OpenElement(923, "input");
                            builder.AddAttribute(924, "value", BindConverter.FormatValue(form.NumberIn));
                            builder.AddAttribute(925, "oninput", EventCallback.Factory.CreateBinder(this, v => form.NumberIn = v!, form.NumberIn));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(926, "div");
                            builder.AddAttribute(927, "class", "ak-alan");
                            builder.OpenElement(928, "span");
                            builder.AddContent(929, L.T("akis.alan.metin"));
                            builder.CloseElement();
                            builder.OpenElement(930, "input");
                            builder.AddAttribute(931, "placeholder", "GOL!, MOLA…");
                            builder.AddAttribute(932, "value", BindConverter.FormatValue(form.Text));
                            builder.AddAttribute(933, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Text = v!, form.Text));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(935, "div");
                            builder.AddAttribute(936, "class", "ak-alan");
                            builder.OpenElement(937, "span");
                            builder.AddContent(938, L.T("akis.alan.alt_satir"));
                            builder.CloseElement();
                            builder.OpenElement(939, "input");
                            builder.AddAttribute(940, "value", BindConverter.FormatValue(form.Subtitle));
                            builder.AddAttribute(941, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Subtitle = v!, form.Subtitle));
                            builder.SetUpdatesAttributeName("value");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        // This closing row applies to every Olay type. It holds Minute as text and
                        // DurationSec as an int.
                        builder.OpenElement(942, "div");
                        builder.AddAttribute(943, "class", "ak-alan-sira");
                        builder.OpenElement(944, "div");
                        builder.AddAttribute(945, "class", "ak-alan");
                        builder.AddAttribute(946, "style", "flex:0 0 80px");
                        builder.OpenElement(947, "span");
                        builder.AddContent(948, L.T("akis.alan.dakika"));
                        builder.CloseElement();
                        builder.OpenElement(949, "input");
                        builder.AddAttribute(950, "value", BindConverter.FormatValue(form.Minute));
                        // Minute is kept as text exactly as typed, unlike the numeric DurationSec
                        // beside it.
                        builder.AddAttribute(951, "oninput", EventCallback.Factory.CreateBinder(this, v => form.Minute = v!, form.Minute));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(953, "div");
                        builder.AddAttribute(954, "class", "ak-alan");
                        builder.OpenElement(955, "span");
                        builder.AddContent(956, L.T("akis.alan.ekranda_kalma"));
                        builder.CloseElement();
                        builder.OpenElement(957, "input");
                        builder.AddAttribute(958, "type", "number");
                        // The 2..30 on-screen limits exist only on the browser control, like those
                        // on the Cagri field that binds the same DurationSec.
                        builder.AddAttribute(959, "min", "2");
                        builder.AddAttribute(960, "max", "30");
                        builder.AddAttribute(961, "value", BindConverter.FormatValue(form.DurationSec, CultureInfo.InvariantCulture));
                        builder.AddAttribute(962, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => form.DurationSec = v, form.DurationSec, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                }
            }
        }
        // The footer is opened after the scrolling area closes, so the save button stays in view
        // however long the form grows.
        builder.CloseElement();
        // Mirrors the check at the top of the form: without a selected row there is neither a form
        // nor a footer.
        if (SelSatir is not null)
        {
            // The footer holds the save button and, while an existing graphic is being edited, the
            // cancel button.
            builder.OpenElement(963, "div");
            builder.AddAttribute(964, "class", "ak-form-alt");
            builder.OpenElement(965, "button");
            builder.AddAttribute(966, "class", "ak-btn pri");
            // GrafikKaydet is the only control in this column that commits the form. The fields
            // above only set values on form.
            builder.AddAttribute(967, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GrafikKaydet));
            // Save is blocked only while no kind is chosen. The field values are not checked here.
            builder.AddAttribute(968, "disabled", string.IsNullOrEmpty(formKind));
            builder.AddAttribute(969, "style", "flex:1");
            // The save label follows formElemanId: the add text for a new graphic, or the shared
            // save text when editing.
            builder.AddContent(970, !formElemanId.HasValue ? L.T("akis.kaydet_ekle") : L.T("ortak.kaydet"));
            builder.CloseElement();
            // Cancel appears only while an existing graphic is being edited. It calls the same
            // FormuKapat as the new-graphic button.
            if (formElemanId.HasValue)
            {
                builder.OpenElement(971, "button");
                builder.AddAttribute(972, "class", "ak-btn");
                builder.AddAttribute(973, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FormuKapat));
                builder.AddContent(974, L.T("ortak.vazgec"));
                builder.CloseElement();
            }
            // Closes the footer inside the selected-row branch.
            builder.CloseElement();
        }
        // Closes the right column, then the body, then the root opened at the top of the method.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
