// 替身：CaldaVel 云服务器（REST + socket.io）。真实的云服务器在此无法获得，这里是一个小的可工作的替代品：
// 回答 NetworkUtil / NetworkTool 发出的请求（同样的路径、谓词、JSON 字段名、X-Auth-Token），数据只存在内存里；
// socket.io（路径 /api/socket.io）提供 init/inited、entrance/entranced、iam 以及 event/notice/docUpgraded/currentUserUpdated。
// 文件上传的令牌指回本服务（/oss/…），上传的字节由本服务保存，并以 /api/clips/url?id=… 下载（支持 Range 与 HEAD）。
// 本服务自己拼出的 .pptx（分支预览、AI 生成的文稿）用此处唯一的 PowerPoint —— stubs/Office 替身的文件格式
// （ppt/presentation.xml 中的 <presentation>/<slide>/<tags>）。
// 登录：验证码打印在控制台；微信扫码永远“未扫码”；套餐与续费一律未付费/已到期；AI 的回答由请求内容算出。
// 只监听 127.0.0.1。用法：node stubs/server/server.js 5080
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const zlib = require('zlib');
const crypto = require('crypto');
const { Server } = require('socket.io');

const PORT = parseInt(process.argv[2] || '5080', 10);
const HOST = '127.0.0.1';
const BASE = `http://${HOST}:${PORT}`;
const API = BASE + '/api';
// 客户端 ConstUtil 中的标签名与 ID 前缀
const TAG = { ppt: 'CXPPTID', branch: 'CXBRANCHID', version: 'CXSLIDEVERSIONID' };
const PPT_PREFIX = 'P', SLIDE_PREFIX = 'S', VERSION_PREFIX = 'V';
const LIKES = ['good', 'thinking', 'like', 'celebrate', 'applause'];
const FREE = { maxDiskMB: 1024, maxPerDocSizeMB: 50, maxDocsNum: 20, superDocNumPerMonth: 5, maxDocUserNum: 5, aiTimes: 20 };

// ---------- 小工具 ----------
const rand = (n) => { let s = ''; const cs = '0123456789abcdefghijklmnopqrstuvwxyz'; const b = crypto.randomBytes(n); for (let i = 0; i < n; i++) s += cs[b[i] % 36]; return s; };
const now = () => new Date().toISOString();
const toIso = (v) => { const d = v ? new Date(v) : null; return d && !isNaN(d) ? d.toISOString() : null; };
const md5 = (buf) => crypto.createHash('md5').update(buf).digest('hex');
const xmlEsc = (s) => String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
const xmlUnesc = (s) => String(s).replace(/&lt;/g, '<').replace(/&gt;/g, '>').replace(/&quot;/g, '"').replace(/&apos;/g, "'").replace(/&amp;/g, '&');
const CRC = Array.from({ length: 256 }, (_, n) => { let c = n; for (let k = 0; k < 8; k++) c = c & 1 ? 0xedb88320 ^ (c >>> 1) : c >>> 1; return c >>> 0; });
const crc32 = (buf) => { let c = 0xffffffff; for (const b of buf) c = CRC[(c ^ b) & 0xff] ^ (c >>> 8); return (c ^ 0xffffffff) >>> 0; };

// zip：写（deflate，固定时间戳，结果可复现）与读（中央目录）
function writeZip(entries, store) {
  const locals = [], centrals = []; let offset = 0;
  for (const [name, data] of entries) {
    const nameBuf = Buffer.from(name, 'utf8'), comp = store ? data : zlib.deflateRawSync(data), crc = crc32(data);
    const h = Buffer.alloc(30); h.writeUInt32LE(0x04034b50, 0); h.writeUInt16LE(20, 4); h.writeUInt16LE(0x0800, 6); h.writeUInt16LE(store ? 0 : 8, 8);
    h.writeUInt16LE(0, 10); h.writeUInt16LE(0x5821, 12); h.writeUInt32LE(crc, 14); h.writeUInt32LE(comp.length, 18); h.writeUInt32LE(data.length, 22); h.writeUInt16LE(nameBuf.length, 26);
    const c = Buffer.alloc(46); c.writeUInt32LE(0x02014b50, 0); c.writeUInt16LE(20, 4); c.writeUInt16LE(20, 6); c.writeUInt16LE(0x0800, 8); c.writeUInt16LE(store ? 0 : 8, 10);
    c.writeUInt16LE(0, 12); c.writeUInt16LE(0x5821, 14); c.writeUInt32LE(crc, 16); c.writeUInt32LE(comp.length, 20); c.writeUInt32LE(data.length, 24); c.writeUInt16LE(nameBuf.length, 28); c.writeUInt32LE(offset, 42);
    locals.push(h, nameBuf, comp); centrals.push(c, nameBuf); offset += 30 + nameBuf.length + comp.length;
  }
  const cd = Buffer.concat(centrals), e = Buffer.alloc(22);
  e.writeUInt32LE(0x06054b50, 0); e.writeUInt16LE(entries.length, 8); e.writeUInt16LE(entries.length, 10); e.writeUInt32LE(cd.length, 12); e.writeUInt32LE(offset, 16);
  return Buffer.concat([...locals, cd, e]);
}
function readZip(buf) {
  const out = new Map();
  let e = buf.length - 22; while (e >= 0 && buf.readUInt32LE(e) !== 0x06054b50) e--;
  if (e < 0) return null;
  let p = buf.readUInt32LE(e + 16); const n = buf.readUInt16LE(e + 10);
  for (let i = 0; i < n; i++) {
    if (buf.readUInt32LE(p) !== 0x02014b50) return null;
    const method = buf.readUInt16LE(p + 10), size = buf.readUInt32LE(p + 20), nl = buf.readUInt16LE(p + 28), xl = buf.readUInt16LE(p + 30), cl = buf.readUInt16LE(p + 32), lo = buf.readUInt32LE(p + 42);
    const name = buf.toString('utf8', p + 46, p + 46 + nl), start = lo + 30 + buf.readUInt16LE(lo + 26) + buf.readUInt16LE(lo + 28), data = buf.subarray(start, start + size);
    out.set(name, method === 8 ? zlib.inflateRawSync(data) : Buffer.from(data));
    p += 46 + nl + xl + cl;
  }
  return out;
}
// png：纯色底加一条由种子决定颜色的横带（头像、二维码图、AI 图片）
function makePng(w, h, seed) {
  const hash = crypto.createHash('md5').update(String(seed)).digest(), bg = [hash[0], hash[1], hash[2]], band = [255 - hash[0], 255 - hash[1], 255 - hash[2]];
  const raw = Buffer.alloc((w * 3 + 1) * h);
  for (let y = 0; y < h; y++) for (let x = 0; x < w; x++) { const c = (y > h / 3 && y < 2 * h / 3) || (hash[3] & 1 && ((x >> 3) + (y >> 3)) % 2) ? band : bg; raw.set(c, y * (w * 3 + 1) + 1 + x * 3); }
  const chunk = (type, data) => { const l = Buffer.alloc(4); l.writeUInt32BE(data.length); const td = Buffer.concat([Buffer.from(type), data]); const c = Buffer.alloc(4); c.writeUInt32BE(crc32(td)); return Buffer.concat([l, td, c]); };
  const ihdr = Buffer.alloc(13); ihdr.writeUInt32BE(w, 0); ihdr.writeUInt32BE(h, 4); ihdr[8] = 8; ihdr[9] = 2;
  return Buffer.concat([Buffer.from([0x89, 0x50, 0x4e, 0x47, 0x0d, 0x0a, 0x1a, 0x0a]), chunk('IHDR', ihdr), chunk('IDAT', zlib.deflateSync(raw)), chunk('IEND', Buffer.alloc(0))]);
}

// ---------- stubs/Office 文稿格式：拆页、拼页、写标签 ----------
const DECK = 'ppt/presentation.xml';
function parseDeck(buf) {
  const zip = buf && readZip(buf);
  const xml = zip && zip.get(DECK) && zip.get(DECK).toString('utf8').replace(/^\uFEFF/, '');
  if (!xml || !/^\s*<presentation\b/.test(xml)) return null;
  const head = xml.match(/<presentation\b[^>]*>/)[0];
  const attr = (n) => { const m = head.match(new RegExp(n + '="([^"]*)"')); return m ? m[1] : null; };
  const slides = (xml.match(/<slide\b[^>]*?(\/>|>[\s\S]*?<\/slide>)/g) || []).map((x) => ({ xml: x, media: [...x.matchAll(/media="([^"]+)"/g)].map((m) => [m[1], zip.get(m[1])]) }));
  return { width: attr('slideWidth') || '720', height: attr('slideHeight') || '540', slides };
}
const slideTag = (xml, name) => { const m = xml.match(new RegExp(`<tag name="${name}" value="([^"]*)"`, 'i')); return m ? xmlUnesc(m[1]) : null; };
function setTag(tagsHolderXml, name, value) {
  const tag = `<tag name="${xmlEsc(name)}" value="${xmlEsc(value)}" />`;
  const m = tagsHolderXml.match(/<tags\s*\/>|<tags>[\s\S]*?<\/tags>/);
  if (!m) return tagsHolderXml.replace(/^<(?:slide|presentation)\b[^>]*>/, (h) => `${h}<tags>${tag}</tags>`);
  const kept = (m[0].match(/<tag\b[^>]*\/>/g) || []).filter((t) => !new RegExp(`name="${name}"`, 'i').test(t));
  return tagsHolderXml.replace(m[0], `<tags>${kept.join('')}${tag}</tags>`);
}
// slides: [{xml, media, tags:{name:value}}]；presTags：文稿级标签
function buildDeck(width, height, slides, presTags) {
  const media = [];
  const body = slides.map((s, i) => {
    let x = s.xml.replace(/^<slide\b([^>]*?)\bid="\d+"/, `<slide$1id="${256 + i}"`);
    for (const [oldName, data] of s.media) { const name = `ppt/media/image${media.length + 1}.bin`; media.push([name, data || Buffer.alloc(0)]); x = x.split(`media="${oldName}"`).join(`media="${name}"`); }
    for (const [k, v] of Object.entries(s.tags || {})) x = setTag(x, k, v);
    return x;
  }).join('');
  let head = `<presentation slideWidth="${width}" slideHeight="${height}"><tags />`;
  for (const [k, v] of Object.entries(presTags || {})) head = setTag(head, k, v);
  return writeZip([[DECK, Buffer.from(head + body + '</presentation>', 'utf8')], ...media]);
}
// 页上的文字（形状文字与备注），用于搜索
function deckText(buf) { const d = parseDeck(buf); return d && d.slides[0] ? xmlUnesc(d.slides[0].xml.replace(/<tags\s*\/>|<tags>[\s\S]*?<\/tags>/, '').replace(/<[^>]+>/g, ' ')).replace(/\s+/g, ' ').trim() : ''; }
// 由文字生成幻灯片（AI 生成）：每页一个标题文本框和一个正文文本框
function textSlide(i, title, body) {
  const box = (n, l, t, w, h, text) => `<shape name="${n}" type="msoTextBox" left="${l}" top="${t}" width="${w}" height="${h}">${xmlEsc(text)}</shape>`;
  return { xml: `<slide id="${256 + i}"><tags />${box('标题 1', 60, 40, 840, 80, title)}${box('内容 2', 60, 150, 840, 330, body || '')}<notes></notes></slide>`, media: [] };
}

// ---------- 内存存储 ----------
const db = {
  users: new Map(), mobiles: new Map(), tokens: new Map(), codes: new Map(), teams: new Map(), teamMembers: [],
  docs: new Map(), slides: new Map(), versions: new Map(), members: new Map(), chats: new Map(), likes: [], notices: new Map(),
  files: new Map(), multiparts: new Map(), slices: new Map(), tasks: new Map(), shares: new Map(), reviewers: new Map(),
  invites: new Map(), qrcodes: new Map(), logs: [],
};
const spaceAI = new Map(); // 空间剩余的格者AI次数

function addFile(name, data, spaceId, creatorId) {
  const id = 'f' + rand(19), ext = path.extname(name || '').toLowerCase();
  const f = { id, name: name || id, ext, bytes: data ? data.length : 0, hash: data ? md5(data) : '', data: data || null, spaceId, creatorId, key: `${spaceId}/${id}${ext}`, sign: rand(24), createdAt: now(), updatedAt: now() };
  db.files.set(id, f);
  return f;
}
const fileUrl = (id) => (id ? `${API}/clips/url?id=${id}` : null);
const fileData = (id) => (db.files.get(id) || {}).data;

function createUser(mobile) {
  const id = 'u' + rand(15);
  const u = { id, mobile, name: '用户' + mobile.slice(-4), password: null, type: 'personal', createdAt: now(), selectedSpaceId: id };
  db.users.set(id, u); db.mobiles.set(mobile, u);
  // 替身中团队由网页端管理：每个新用户都加入演示团队，以便切换空间、团队云文稿等可用
  const team = [...db.teams.values()][0];
  db.teamMembers.push({ id: team.id + 'M' + rand(8), teamId: team.id, userId: id, role: db.teamMembers.some((m) => m.teamId === team.id) ? 'member' : 'owner', status: 'activated', name: u.name, createdAt: now() });
  return u;
}
function issueToken(u) { const t = rand(32); db.tokens.set(t, u.id); return t; }
const avatarUrl = (u) => `${API}/avatars/${u.id}.png`;
const teamMember = (teamId, userId) => db.teamMembers.find((m) => m.teamId === teamId && m.userId === userId);
function spaceOf(id) {
  if (db.users.has(id)) return { id, type: 'user', name: db.users.get(id).name };
  const t = db.teams.get(id); return t ? { id, type: 'team', name: t.name } : null;
}
const inSpace = (u, spaceId) => spaceId === u.id || !!(teamMember(spaceId, u.id) && teamMember(spaceId, u.id).status === 'activated');
const usedDiskKB = (u) => Math.ceil([...db.docs.values()].filter((d) => d.creatorId === u.id && d.spaceType === 'user' && !d.deletedAt).reduce((a, d) => a + d.bytes, 0) / 1024);
const memberOf = (doc, userId) => [...db.members.values()].find((m) => m.docId === doc.id && m.userId === userId);
function canAccess(u, doc) {
  if (!doc || doc.deletedAt) return false;
  return doc.creatorId === u.id || !!memberOf(doc, u.id) || (doc.spaceType === 'team' && doc.isPublic && inSpace(u, doc.spaceId));
}
const docSlides = (doc) => doc.order.map((id) => db.slides.get(id));
const slideVersions = (slide) => [...db.versions.values()].filter((v) => v.slideId === slide.id).sort((a, b) => b.num - a.num);

// ---------- 实体视图（字段名即 src/CaldaVel/Entity 中的属性名） ----------
const creatorView = (u) => (u ? { id: u.id, name: u.name, avatar: avatarUrl(u), type: u.type } : null);
const personView = (u) => (u ? { id: u.id, userId: u.id, name: u.name, avatar: avatarUrl(u), mobile: u.mobile, type: u.type } : null);
function userView(u, token) {
  const sp = spaceOf(u.selectedSpaceId) || spaceOf(u.id);
  const docs = [...db.docs.values()].filter((d) => d.creatorId === u.id && !d.deletedAt);
  return {
    id: u.id, userId: u.id, name: u.name, wholeName: u.name, mobile: u.mobile, role: '', status: 'activated', token: token || '',
    avatar: avatarUrl(u), isActivated: true, type: u.type, createdAt: u.createdAt,
    maxDocsNum: FREE.maxDocsNum, usedDocsNum: docs.length, maxPerDocSizeMB: FREE.maxPerDocSizeMB, usedDiskKB: usedDiskKB(u), maxDiskMB: FREE.maxDiskMB,
    superDocNumPerMonth: FREE.superDocNumPerMonth, superDocNumLeft: Math.max(0, FREE.superDocNumPerMonth - docs.length),
    curSpaceId: sp.id, curSpaceType: sp.type, curDocSpaceId: sp.id, curDocSpaceType: sp.type, zaldanoAITimes: aiTimes(sp.id),
  };
}
function spaceEntryView(u, spaceId) {
  const sp = spaceOf(spaceId), tm = sp.type === 'team' ? teamMember(spaceId, u.id) : null;
  return {
    id: sp.id, name: sp.name, wholeName: sp.name, type: sp.type, avatar: avatarUrl(sp.type === 'user' ? u : sp),
    memberName: u.name, memberAvatar: avatarUrl(u), memberStatus: tm ? tm.status : 'activated', status: tm ? tm.status : 'activated',
    role: tm ? tm.role : 'owner', isOwner: tm ? tm.role === 'owner' : true, selected: u.selectedSpaceId === spaceId, userId: u.id,
    createdAt: tm ? tm.createdAt : u.createdAt, invitee: personView(u),
  };
}
function teamUserView(tm) {
  const u = db.users.get(tm.userId);
  return { id: tm.id, userId: u.id, name: u.name, wholeName: u.name, mobile: u.mobile, avatar: avatarUrl(u), role: tm.role, status: tm.status, memberStatus: tm.status, type: u.type, createdAt: tm.createdAt, user: personView(u) };
}
function memberView(m) {
  const u = db.users.get(m.userId);
  return { id: m.id, userId: u.id, role: m.role, name: m.name || u.name, avatar: avatarUrl(u), mobile: u.mobile, type: u.type, docId: m.docId, createdAt: m.createdAt, user: personView(u) };
}
const aiTimes = (spaceId) => (spaceAI.has(spaceId) ? spaceAI.get(spaceId) : FREE.aiTimes);
const branchId = (doc) => doc.id + 'B1';
// 分支幻灯片ID：分支ID + 页号（幻灯片ID 去掉前 12 位的文稿ID）
const branchSlideId = (slide) => branchId(db.docs.get(slide.docId)) + slide.id.slice(12);
function docView(doc) {
  const creator = db.users.get(doc.creatorId);
  return {
    id: doc.id, name: doc.name, ext: doc.ext, type: 'ppt', hash: doc.hash, bytes: doc.bytes, fileId: doc.fileId, path: fileUrl(doc.fileId),
    creatorId: doc.creatorId, creator: creatorView(creator), spaceId: doc.spaceId, spaceType: doc.spaceType, super: doc.super, isPublic: doc.isPublic,
    illegal: doc.illegal, defaultShareId: doc.shareId, shared: doc.shared, branchId: branchId(doc), defaultBranchId: branchId(doc),
    maxDocUserNum: FREE.maxDocUserNum, userNum: [...db.members.values()].filter((m) => m.docId === doc.id).length,
    slideNum: doc.order.filter((id) => db.slides.get(id).inBranch).length, snapImage: snapOf(doc, 0),
    unsolvedSlideNum: unsolvedSlideNum(doc), createdAt: doc.createdAt, updatedAt: doc.updatedAt, deletedAt: doc.deletedAt, releaseUpdatedAt: doc.releaseUpdatedAt,
  };
}
function snapOf(doc, i) { const s = db.slides.get(doc.order.filter((id) => db.slides.get(id).inBranch)[i]); return s ? fileUrl(db.versions.get(s.versionId).snapId) : null; }
const unsolvedSlideNum = (doc) => new Set([...db.chats.values()].filter((c) => c.docId === doc.id && !c.repliedId && c.status === 'opened').map((c) => c.slideId)).size;
function slideVersionView(v) {
  const doc = db.docs.get(v.docId), slide = db.slides.get(v.slideId);
  return {
    id: v.id, versionId: v.id, slideId: v.slideId, docId: v.docId, docName: doc.name, version: v.num, path: fileUrl(v.fileId),
    snapImage: fileUrl(v.snapId), smallSnapImage: fileUrl(v.snapId), smallImage: fileUrl(v.snapId), highlight: [],
    isDeleted: !!v.deletedAt, deletedAt: v.deletedAt, creatorId: v.creatorId, creator: creatorView(db.users.get(v.creatorId)),
    notes: slide.notes, createdAt: v.createdAt, updatedAt: v.updatedAt,
  };
}
function versionItemView(v) {
  const doc = db.docs.get(v.docId), slide = db.slides.get(v.slideId);
  return {
    id: v.id, slideId: v.slideId, pptId: v.docId, path: fileUrl(v.fileId), snapImage: fileUrl(v.snapId), smallSnapImage: fileUrl(v.snapId),
    notes: slide.notes, text: v.text || '', isDeleted: v.deletedAt ? 'yes' : 'no', pageNo: doc.order.filter((id) => db.slides.get(id).inBranch).indexOf(slide.id) + 1,
    version: v.num, creatorId: v.creatorId, createdAt: v.createdAt, updatedAt: v.updatedAt,
  };
}
function slideItemView(slide) {
  const doc = db.docs.get(slide.docId), v = db.versions.get(slide.versionId), b = branchId(doc);
  return {
    id: slide.id, slideId: slide.id, branchId: b, pptId: doc.id, versionId: v.id, version: slideVersionView(v), versionNum: v.num,
    status: slide.status, userId: slide.userId, notes: slide.notes, hidden: slide.hidden, isDeleted: slide.inBranch ? 'no' : 'yes',
    slideOrder: doc.order.indexOf(slide.id) + 1, deletedAt: slide.inBranch ? null : slide.deletedAt, createdAt: slide.createdAt, updatedAt: slide.updatedAt,
    branchSlide: { id: branchSlideId(slide), branchId: b, slideId: slide.id, versionId: v.id, status: slide.status, userId: slide.userId, createdAt: slide.createdAt, updatedAt: slide.updatedAt },
  };
}
function branchView(doc) {
  const live = docSlides(doc).filter((s) => s.inBranch);
  return {
    id: branchId(doc), pptId: doc.id, name: doc.name, path: fileUrl(doc.fileId), previewPath: fileUrl(doc.previewFileId), slideNum: live.length,
    versionIds: live.map((s) => s.versionId).join(','), sortedSlideIds: live.map((s) => s.id).join(','), slideId: live.length ? live[0].id : null,
    versions: live.map((s) => versionItemView(db.versions.get(s.versionId))),
    createdAt: doc.createdAt, updatedAt: doc.branchUpdatedAt, previewedAt: doc.previewedAt, publishedAt: doc.publishedAt,
  };
}
function pptDetailView(doc) {
  return { id: doc.id, name: doc.name, status: 'done', defaultBranchId: branchId(doc), isDeleted: doc.deletedAt ? 'yes' : 'no', userId: doc.creatorId,
    width: doc.width, height: doc.height, slideNum: docSlides(doc).filter((s) => s.inBranch).length, slides: doc.order.join(','), branch: branchView(doc), createdAt: doc.createdAt, updatedAt: doc.updatedAt };
}
function pptFileItemView(doc, u) {
  const live = docSlides(doc).filter((s) => s.inBranch), snaps = live.map((s) => fileUrl(db.versions.get(s.versionId).snapId)), m = memberOf(doc, u.id);
  return { id: doc.id, name: doc.name, status: 'done', defaultBranchId: branchId(doc), slides: doc.order.join(','), isDeleted: doc.deletedAt ? 'yes' : 'no',
    snapImages: snaps, smallSnapImages: snaps, userId: doc.creatorId, totalBytes: doc.bytes, width: doc.width, height: doc.height, slideNum: live.length,
    creator: creatorView(db.users.get(doc.creatorId)), avatar: avatarUrl(db.users.get(doc.creatorId)), pptUser: m ? memberView(m) : null,
    branch: { id: branchId(doc), name: doc.name, pptId: doc.id, updatedAt: doc.branchUpdatedAt },
    unsolvedSlideNum: unsolvedSlideNum(doc), createdAt: doc.createdAt, updatedAt: doc.updatedAt };
}
function chatView(c) {
  return { id: c.id, pptId: c.docId, docId: c.docId, slideId: c.slideId, versionId: c.versionId, repliedId: c.repliedId, status: c.status,
    replyNum: [...db.chats.values()].filter((r) => r.repliedId === c.id).length, duration: c.duration, content: c.content, voice: c.voice, area: c.area,
    mentionUserIds: c.mentionUserIds.join(','), mentionUsers: c.mentionUserIds.map((id) => creatorView(db.users.get(id))).filter(Boolean),
    creatorId: c.creatorId, creator: creatorView(db.users.get(c.creatorId)), createdAt: c.createdAt, updatedAt: c.updatedAt };
}
function noticeView(n) {
  return { id: n.id, type: n.type, targetType: n.targetType, targetId: n.targetId, docId: n.docId, spaceId: n.spaceId, userId: n.userId, category: 'important',
    status: n.status, description: n.description, content: JSON.stringify(n.content), creatorId: n.creatorId, creator: creatorView(db.users.get(n.creatorId)),
    createdAt: n.createdAt, updatedAt: n.updatedAt };
}
const likeView = (l) => ({ targetId: l.slideId, like: l.like, creatorId: l.creatorId, createdAt: l.createdAt });
function reviewerView(r) {
  const valid = new Date(r.expiredAt) > new Date();
  return { id: r.id, docId: r.docId, name: r.name.length > 10 ? r.name.slice(0, 10) + '...' : r.name, wholeName: r.name, token: r.token, expiredAt: r.expiredAt,
    isValidLink: valid, chatNum: 0, createdAt: r.createdAt }; // 审阅人在网页端评论，替身没有网页端
}
function inviteView(inv) {
  const exp = inv.expiredAt ? new Date(inv.expiredAt) : null;
  const p = (n) => String(n).padStart(2, '0'), fmt = (d) => `${d.getFullYear()}-${p(d.getMonth() + 1)}-${p(d.getDate())} ${p(d.getHours())}:${p(d.getMinutes())}`;
  const status = inv.status === 'enabled' && exp && exp < new Date() ? 'expired' : inv.status;
  return { id: inv.id, code: inv.code, role: inv.role, duration: inv.duration, status, expiredAt: inv.expiredAt, expiredString: exp ? fmt(exp) + ' 前有效' : '永久有效' };
}
const shareView = (sh) => ({ id: sh.id, docId: sh.docId, branchId: branchId(db.docs.get(sh.docId)), url: `${BASE}/share/${sh.id}`, createdAt: sh.createdAt, updatedAt: sh.updatedAt });

// ---------- HTTP ----------
class HttpError extends Error { constructor(status, code, message) { super(message); this.status = status; this.code = code; } }
const fail = (status, code, message) => { throw new HttpError(status, code, message); };
const NOT_FOUND = (what) => fail(404, 'notFound', (what || '资源') + '不存在');
function send(res, status, body, headers) {
  const buf = Buffer.isBuffer(body) ? body : Buffer.from(typeof body === 'string' ? body : JSON.stringify(body), 'utf8');
  res.writeHead(status, { 'Content-Type': Buffer.isBuffer(body) ? 'application/octet-stream' : typeof body === 'string' ? 'text/plain; charset=utf-8' : 'application/json; charset=utf-8', 'Content-Length': buf.length, ...headers });
  res.end(buf);
}
// 列表分页：_startIndex/_maxResults，总条数放在 X-Total-Count（ConstUtil.RecordTotalNum）
function page(list, q, map) {
  const start = parseInt(q.get('_startIndex') || '0', 10) || 0, max = parseInt(q.get('_maxResults') || '100', 10) || 100;
  return { body: list.slice(start, start + max).map(map || ((x) => x)), headers: { 'X-Total-Count': String(list.length) } };
}
function parseBody(req, buf) {
  const type = (req.headers['content-type'] || '').toLowerCase();
  if (type.startsWith('application/json')) { const t = buf.toString('utf8').trim(); return t && t !== 'null' ? JSON.parse(t) : {}; }
  if (type.startsWith('application/x-www-form-urlencoded')) return Object.fromEntries(new URLSearchParams(buf.toString('utf8')));
  return {};
}
// multipart/form-data 中的第一个文件（WebClient.UploadFile 的格式）
function multipartFile(req, buf) {
  const m = (req.headers['content-type'] || '').match(/boundary=(?:"([^"]+)"|([^;]+))/);
  if (!m) return { name: null, data: buf };
  const boundary = Buffer.from('--' + (m[1] || m[2]));
  let p = buf.indexOf(boundary);
  while (p >= 0) {
    const headEnd = buf.indexOf('\r\n\r\n', p), next = buf.indexOf(boundary, headEnd);
    if (headEnd < 0 || next < 0) break;
    const head = buf.toString('utf8', p, headEnd), fn = head.match(/filename="([^"]*)"/);
    if (fn) return { name: fn[1], data: buf.subarray(headEnd + 4, next - 2) };
    p = next;
  }
  return { name: null, data: Buffer.alloc(0) };
}
function authUser(req) {
  const t = req.headers['x-auth-token'], id = t && db.tokens.get(t);
  if (!id) fail(401, 'unauthorized', '登录已过期');
  return db.users.get(id);
}
// 文件下载：Range（206 + Content-Range）与 HEAD
function serveBytes(req, res, data, type, name) {
  const total = data.length, headers = { 'Content-Type': type || 'application/octet-stream', 'Accept-Ranges': 'bytes' };
  if (name) headers['Content-Disposition'] = `attachment; filename*=UTF-8''${encodeURIComponent(name)}`;
  let status = 200, body = data;
  const r = req.headers.range && req.headers.range.match(/^bytes=(\d*)-(\d*)$/);
  if (req.headers.range) {
    let a = r && r[1] !== '' ? parseInt(r[1], 10) : NaN, b = r && r[2] !== '' ? parseInt(r[2], 10) : total - 1;
    if (r && r[1] === '' && r[2] !== '') { a = Math.max(0, total - parseInt(r[2], 10)); b = total - 1; }
    if (!r || isNaN(a) || a >= total || b < a) { res.writeHead(416, { 'Content-Range': `bytes */${total}` }); return res.end(); }
    b = Math.min(b, total - 1); status = 206; body = data.subarray(a, b + 1); headers['Content-Range'] = `bytes ${a}-${b}/${total}`;
  }
  headers['Content-Length'] = body.length;
  res.writeHead(status, headers);
  res.end(req.method === 'HEAD' ? undefined : body);
}
const MIME = { '.jpg': 'image/jpeg', '.jpeg': 'image/jpeg', '.png': 'image/png', '.pptx': 'application/vnd.openxmlformats-officedocument.presentationml.presentation', '.zip': 'application/zip', '.xml': 'application/xml', '.mp3': 'audio/mpeg', '.wav': 'audio/wav', '.mp4': 'video/mp4' };

// ---------- 实时推送 ----------
let io = null;
const userRoom = (id) => 'user:' + id, docRoom = (id) => 'doc:' + id;
// 文稿的变化推送给该文稿房间里其他用户：event 的参数是 CXEvent（value/prev 为 JSON 字符串）
function docEvent(doc, actor, type, targetId, value, prev) {
  const ev = { id: 'e' + rand(15), type, docId: doc.id, targetId, creatorId: actor.id, createdAt: now(),
    value: typeof value === 'string' ? value : JSON.stringify(value || {}), prev: typeof prev === 'string' ? prev : JSON.stringify(prev || {}) };
  if (io) io.to(docRoom(doc.id)).except(userRoom(actor.id)).emit('event', ev);
}
// 通知：存入被通知者的通知列表，并以 notice 事件推送给他
function notify(userId, actor, doc, type, description, extra) {
  if (!userId || userId === actor.id || !db.users.has(userId)) return;
  const n = { id: 'n' + rand(15), userId, type, targetType: doc ? 'doc' : 'user', targetId: doc ? doc.id : userId, docId: doc ? doc.id : null,
    spaceId: doc && doc.spaceType === 'team' ? doc.spaceId : userId, creatorId: actor.id, status: 'unread', description,
    content: { targetName: doc ? doc.name : '', user: creatorView(actor), role: (extra && extra.role) || '', duration: 0 }, createdAt: now(), updatedAt: now() };
  db.notices.set(n.id, n);
  if (io) io.to(userRoom(userId)).emit('notice', noticeView(n));
}
const docPeople = (doc) => [...new Set([doc.creatorId, ...[...db.members.values()].filter((m) => m.docId === doc.id).map((m) => m.userId)])];
function userUpdated(u) { if (io) io.to(userRoom(u.id)).emit('currentUserUpdated', userView(u)); }

// ---------- 文稿、幻灯片、版本 ----------
function touch(doc) { doc.updatedAt = doc.branchUpdatedAt = now(); }
function newVersion(slide, u, fileId, snapId, id) {
  const num = slideVersions(slide).length + 1;
  const v = { id: id || slide.id + VERSION_PREFIX + rand(5), slideId: slide.id, docId: slide.docId, num, fileId, snapId, creatorId: u.id, createdAt: now(), updatedAt: now(), deletedAt: null, text: deckText(fileData(fileId)) };
  db.versions.set(v.id, v);
  slide.versionId = v.id; slide.updatedAt = v.createdAt;
  return v;
}
function newSlide(doc, u, fileId, snapId, pos, versionId) {
  const n = doc.order.reduce((m, id) => Math.max(m, parseInt(id.slice(13), 10) || 0), 0) + 1;
  const slide = { id: versionId ? versionId.slice(0, -6) : doc.id + SLIDE_PREFIX + n, docId: doc.id, status: 'none', userId: null, notes: '', hidden: 'no', inBranch: true, deletedAt: null, createdAt: now(), updatedAt: now(), versionId: null };
  db.slides.set(slide.id, slide);
  const live = doc.order.filter((id) => db.slides.get(id).inBranch), at = pos && pos - 1 < live.length ? doc.order.indexOf(live[Math.max(0, pos - 1)]) : doc.order.length;
  doc.order.splice(at, 0, slide.id);
  newVersion(slide, u, fileId, snapId, versionId);
  return slide;
}
function needFile(id, what) { const f = id && db.files.get(id); if (!f || !f.data) fail(400, 'fileNotUploaded', (what || '文件') + '尚未上传'); return f; }
// 新文稿：把上传的整份文稿按页拆成每页一个文件（stubs/Office 格式时），每页配上对应的缩略图
function createDoc(u, spaceId, fileId, snapIds, expectId) {
  const sp = spaceOf(spaceId); if (!sp || !inSpace(u, spaceId)) fail(403, 'forbidden', '无权访问该空间');
  const f = needFile(fileId, '文稿');
  if (sp.type === 'user') {
    if (f.bytes / 1048576 > FREE.maxPerDocSizeMB) fail(403, 'exceedLimit', `文稿大小超过${FREE.maxPerDocSizeMB}MB，无法上传。`);
    if (usedDiskKB(u) + f.bytes / 1024 > FREE.maxDiskMB * 1024) fail(403, 'exceedLimit', '可用容量不足。');
    if ([...db.docs.values()].filter((d) => d.creatorId === u.id && d.spaceType === 'user' && !d.deletedAt).length >= FREE.maxDocsNum) fail(403, 'exceedLimit', `免费会员最多上传${FREE.maxDocsNum}份文稿。`);
  }
  const id = expectId && /^P[0-9A-Za-z]{11}$/.test(expectId) && !db.docs.has(expectId) ? expectId : PPT_PREFIX + rand(11);
  const deck = parseDeck(f.data), snaps = (snapIds || []).map((s) => needFile(s, '缩略图').id);
  const count = snaps.length || (deck ? deck.slides.length : 0);
  const doc = { id, name: path.basename(f.name, f.ext), ext: f.ext || '.pptx', fileId: f.id, hash: f.hash, bytes: f.bytes, creatorId: u.id, spaceId, spaceType: sp.type,
    super: 'yes', isPublic: sp.type === 'team', illegal: 'no', shared: 'no', shareId: null, order: [], width: Math.round(deck ? +deck.width : 720), height: Math.round(deck ? +deck.height : 540),
    createdAt: now(), updatedAt: now(), branchUpdatedAt: now(), previewedAt: null, publishedAt: null, releaseUpdatedAt: null, deletedAt: null, previewFileId: null };
  db.docs.set(id, doc);
  for (let i = 0; i < count; i++) {
    const one = deck && deck.slides[i] ? addFile(`${doc.name}-${i + 1}.pptx`, buildDeck(deck.width, deck.height, [deck.slides[i]]), spaceId, u.id).id : f.id;
    // 上传前已写在页上的版本ID（文稿ID+S+页号+V+5位）沿用；期望的文稿ID未被采用时换成实际的文稿ID
    let vid = deck && deck.slides[i] ? slideTag(deck.slides[i].xml, TAG.version) : null;
    if (vid && expectId && vid.startsWith(expectId)) vid = id + vid.slice(12);
    if (!(vid && new RegExp(`^${id}${SLIDE_PREFIX}\\d+${VERSION_PREFIX}[0-9A-Za-z]{5}$`).test(vid) && !db.slides.has(vid.slice(0, -6)))) vid = null;
    newSlide(doc, u, one, snaps[i] || null, 0, vid);
  }
  const mid = id + 'M' + rand(7);
  db.members.set(mid, { id: mid, docId: id, userId: u.id, role: 'owner', name: u.name, createdAt: now() });
  return doc;
}
// 分支预览：把分支中各页当前版本的文件拼成一份文稿，页上写版本ID标签，文稿上写文稿ID、分支ID标签
function buildPreview(doc) {
  const live = docSlides(doc).filter((s) => s.inBranch), parts = [];
  for (const s of live) {
    const v = db.versions.get(s.versionId), deck = parseDeck(fileData(v.fileId));
    const one = deck && deck.slides[0] ? deck.slides[0] : textSlide(parts.length, `第 ${parts.length + 1} 页`, '');
    parts.push({ ...one, tags: { [TAG.version]: v.id } });
  }
  const data = buildDeck(doc.width, doc.height, parts, { [TAG.ppt]: doc.id, [TAG.branch]: branchId(doc) });
  const f = addFile(doc.name + (doc.ext || '.pptx'), data, doc.spaceId, doc.creatorId);
  doc.previewFileId = f.id; doc.previewedAt = now();
}
function findDoc(u, id) { const d = db.docs.get(id); if (!d || d.deletedAt) NOT_FOUND('文稿'); if (!canAccess(u, d)) fail(403, 'forbidden', '无权访问该文稿'); return d; }
const docOfBranch = (u, b) => { if (!/B1$/.test(b)) NOT_FOUND('分支'); return findDoc(u, b.slice(0, -2)); };
// 幻灯片ID 也可以是版本ID（客户端常以版本ID查幻灯片）或分支幻灯片ID（文稿ID+B1+页号）
function findSlide(u, id) {
  let s = db.slides.get(id) || (db.versions.get(id) && db.slides.get(db.versions.get(id).slideId));
  if (!s && id.slice(12, 14) === 'B1') s = db.slides.get(id.slice(0, 12) + id.slice(14));
  if (!s) NOT_FOUND('幻灯片');
  findDoc(u, s.docId);
  return s;
}
function findVersion(u, id) { const v = db.versions.get(id); if (!v) NOT_FOUND('版本'); findDoc(u, v.docId); return v; }
function canEdit(u, doc) { const m = memberOf(doc, u.id); if (doc.creatorId !== u.id && !(m && m.role !== 'reader') && !(doc.isPublic && inSpace(u, doc.spaceId))) fail(403, 'forbidden', '只读成员不能修改文稿'); }

// ---------- 路由表：[谓词, 路径（/api 之后）, 处理函数, 选项] ----------
const ROLES = ['owner', 'admin', 'member', 'editor', 'editer', 'reader'];
const list = (q, arr, map) => page(arr, q, map);
const bySortDesc = (k) => (a, b) => (a[k] < b[k] ? 1 : a[k] > b[k] ? -1 : 0);
const isNullParam = (v) => v != null && v.trim() === '.null.';
const routes = [
  // ----- 登录、注册、会话 -----
  ['POST', '/demands/sessions', ({ body }) => {
    const mobile = String(body.mobile || '');
    if (!/^\d{11}$/.test(mobile)) fail(400, 'invalidMobile', '手机号格式不正确');
    const code = String(crypto.randomInt(100000, 1000000));
    db.codes.set(mobile, code);
    console.log(`[短信验证码] ${mobile} ${code}`);
    return db.mobiles.has(mobile) ? 'session' : 'user'; // EUserRegisterStatus：session 已注册，user 未注册
  }, { public: true }],
  ['POST', '/session', ({ body }) => {
    const u = db.mobiles.get(String(body.account || ''));
    if (body.code != null) {
      if (!u) fail(404, 'notFound', '用户未注册');
      if (db.codes.get(u.mobile) !== String(body.code)) fail(400, 'invalidCode', '验证码错误');
      db.codes.delete(u.mobile);
    } else if (!u || !u.password || u.password !== String(body.password || '')) fail(404, 'notFound', '用户未注册'); // 调用方把 notFound 显示为“用户未注册！”
    return userView(u, issueToken(u));
  }, { public: true }],
  ['GET', '/session', ({ user, token }) => userView(user(), token)],
  ['DELETE', '/session', ({ req }) => { db.tokens.delete(req.headers['x-auth-token']); return {}; }],
  ['POST', '/users', ({ body }) => {
    const mobile = String(body.mobile || '');
    if (!db.codes.has(mobile) || db.codes.get(mobile) !== String(body.code || '')) fail(400, 'invalidCode', '验证码错误');
    if (db.mobiles.has(mobile)) fail(409, 'conflict', '该手机号已注册');
    db.codes.delete(mobile);
    const u = createUser(mobile);
    if (body.password) u.password = String(body.password);
    return userView(u, issueToken(u));
  }, { public: true }],
  ['PUT', '/users/:id/activation', ({ params, body }) => {
    const u = db.users.get(params.id); if (!u) NOT_FOUND('用户');
    if (db.codes.get(u.mobile) !== String(body.code || '')) fail(400, 'invalidCode', '激活码错误');
    db.codes.delete(u.mobile);
    return userView(u, issueToken(u));
  }, { public: true }],
  ['GET', '/users/mobiles/:mobile/info', ({ params }) => { const u = db.mobiles.get(params.mobile); if (!u) NOT_FOUND('用户'); return { ...personView(u), isActivated: true }; }],
  // 微信扫码：替身中没有人会扫码，检查永远是 pending
  ['GET', '/wechat/login/qrcode', () => { const uid = 'q' + rand(15); db.qrcodes.set(uid, { uid, createdAt: now() }); return { uid, url: `${API}/wechat/login/qrcode/${uid}.png` }; }, { public: true }],
  ['GET', '/wechat/login/qrcode/:png', ({ req, res, params }) => serveBytes(req, res, makePng(180, 180, params.png), 'image/png'), { public: true, raw: true }],
  ['GET', '/wechat/login/check', ({ q }) => { if (!db.qrcodes.has(q.get('uid') || '')) NOT_FOUND('二维码'); return { status: 'pending', code: null }; }, { public: true }],
  ['POST', '/wechat/:kind/session', () => fail(400, 'invalidCode', '微信授权码无效'), { public: true }],
  ['GET', '/avatars/:png', ({ req, res, params }) => serveBytes(req, res, makePng(64, 64, params.png), 'image/png'), { public: true, raw: true }],

  // ----- 空间、团队、套餐 -----
  ['GET', '/users/:id/spaces', ({ user, q }) => {
    const u = user(), ids = [u.id, ...db.teamMembers.filter((m) => m.userId === u.id).map((m) => m.teamId)];
    return list(q, ids, (id) => spaceEntryView(u, id));
  }],
  ['PUT', '/spaces/:id/selected', ({ user, params }) => {
    const u = user(); if (!spaceOf(params.id)) NOT_FOUND('空间'); if (!inSpace(u, params.id)) fail(403, 'forbidden', '不是该空间的成员');
    u.selectedSpaceId = params.id; userUpdated(u);
    return spaceEntryView(u, params.id);
  }],
  ['GET', '/spaces/:id', ({ user, params }) => {
    const u = user(), sp = spaceOf(params.id); if (!sp) NOT_FOUND('空间'); if (!inSpace(u, sp.id)) fail(403, 'forbidden', '不是该空间的成员');
    return { id: sp.id, name: sp.name, type: sp.type, spaceType: sp.type, zaldanoAITimes: aiTimes(sp.id), isPublic: sp.type === 'team', createdAt: sp.type === 'team' ? db.teams.get(sp.id).createdAt : u.createdAt };
  }],
  // 套餐：团队套餐一律未续费、今日零点已到期；个人空间没有套餐
  ['GET', '/spaces/:id/packages', ({ user, params, q }) => {
    const u = user(), sp = spaceOf(params.id); if (!sp) NOT_FOUND('空间'); if (!inSpace(u, sp.id)) fail(403, 'forbidden', '不是该空间的成员');
    const d = new Date(), p = (n) => String(n).padStart(2, '0'), day = `${d.getFullYear()}-${p(d.getMonth() + 1)}-${p(d.getDate())}`;
    const pk = sp.type === 'team' ? [{ id: sp.id + 'K1', spaceId: sp.id, name: '团队版', amount: 0, paid: false, status: 'expired', startTime: `${day}T00:00:00`, endTime: `${day}T00:00:00` }] : [];
    return list(q, pk.filter((x) => (!q.get('endTime_gte') || x.endTime.slice(0, 10) >= q.get('endTime_gte')) && (!q.get('endTime_lte') || x.endTime.slice(0, 10) <= q.get('endTime_lte'))));
  }],
  ['GET', '/teams/:id/users', ({ user, params, q }) => {
    const u = user(); if (!db.teams.has(params.id)) { if (params.id === u.id) return list(q, []); NOT_FOUND('团队'); }
    if (!inSpace(u, params.id)) fail(403, 'forbidden', '不是该团队的成员');
    return list(q, db.teamMembers.filter((m) => m.teamId === params.id), teamUserView);
  }],
  ['GET', '/users/:id/collaborators', ({ user, q }) => {
    const u = user(), mine = [...db.docs.values()].filter((d) => !d.deletedAt && docPeople(d).includes(u.id));
    const ids = [...new Set(mine.flatMap(docPeople))].filter((id) => id !== u.id);
    return list(q, ids, (id) => { const o = db.users.get(id); return { id: o.id, userId: o.id, role: 'member', name: o.name, avatar: avatarUrl(o), mobile: o.mobile, type: o.type, user: personView(o) }; });
  }],
  ['POST', '/users/:id/logs', ({ user, body }) => { const u = user(); for (const e of body.events || []) db.logs.push({ ...e, userId: u.id, receivedAt: now() }); return {}; }],
];

// ----- 文件：上传令牌、代理上传、分片上传、片段 -----
routes.push(
  // 令牌里的 auth.url 指回本服务的 /oss/…；分片上传时 multipartPartAuths[0].url 带 partNumber 与 uploadId，完成时 POST 到 auth.url
  ['POST', '/spaces/:id/files/auths', ({ user, params, body }) => {
    const u = user(); if (!spaceOf(params.id) || !inSpace(u, params.id)) fail(403, 'forbidden', '不是该空间的成员');
    const files = body.files || []; if (!files.length) fail(400, 'invalidParam', '缺少 files');
    return files.map((fd) => {
      const f = addFile(String(fd.name || 'file'), null, params.id, u.id); f.expectBytes = fd.bytes; f.expectHash = fd.hash;
      const date = new Date().toUTCString(), type = MIME[f.ext] || 'application/octet-stream', url = `${BASE}/oss/${f.key}`;
      const token = { id: f.id, key: f.key, cloudPlatform: 'stand-in', multipartPartSize: 5 * 1024 * 1024,
        auth: { url, Authorization: 'OSS stand-in:' + f.sign, headers: { 'Content-Type': type, 'x-oss-date': date, 'x-oss-storage-class': 'Standard', 'x-oss-meta-md5': String(fd.hash || '') } },
        multipartPartAuths: [] };
      if (fd.multipart) {
        const uploadId = 'm' + rand(23); db.multiparts.set(uploadId, { fileId: f.id, parts: new Map() });
        token.auth.url = `${url}?uploadId=${uploadId}`;
        token.multipartPartAuths = [{ url: `${url}?partNumber=1&uploadId=${uploadId}`, Authorization: 'OSS stand-in:' + f.sign, headers: { 'Content-Type': type, 'Content-Length': String(token.multipartPartSize), 'x-oss-date': date } }];
      }
      return token;
    });
  }],
  // 代理上传（WebClient.UploadFile 的 multipart/form-data）
  ['POST', '/users/:id/files', ({ user, req, raw, q }) => {
    const u = user(), part = multipartFile(req, raw), name = q.get('name') || part.name || 'file';
    const f = addFile(name, Buffer.from(part.data), u.selectedSpaceId, u.id);
    return { id: f.id, name: f.name, hash: f.hash, bytes: f.bytes, path: fileUrl(f.id), createdAt: f.createdAt, updatedAt: f.updatedAt };
  }],
  // 分片上传（JSON：index/total/hash/size/file(base64)），收齐后合成一个文件
  ['PUT', '/users/:id/files/slices', ({ user, body }) => {
    const u = user(), data = Buffer.from(String(body.file || ''), 'base64'), index = +body.index, total = +body.total;
    if (!(total > 0 && index >= 0 && index < total)) fail(400, 'invalidParam', '分片序号不正确');
    if (md5(data) !== String(body.hash) || data.length !== +body.size) fail(400, 'hashMismatch', '分片校验失败');
    const sl = index === 0 || !db.slices.has(u.id) ? { total, parts: [] } : db.slices.get(u.id); db.slices.set(u.id, sl);
    sl.parts[index] = data;
    if (sl.parts.filter(Boolean).length < total) return { index, total };
    db.slices.delete(u.id);
    const f = addFile('slices.pptx', Buffer.concat(sl.parts), u.selectedSpaceId, u.id);
    return { id: f.id, hash: f.hash, bytes: f.bytes, updatedAt: f.updatedAt };
  }],
  ['GET', '/clips/hash/:hash/bytes/:bytes/:ext', ({ user, params }) => {
    user();
    const ext = params.ext.startsWith('.') ? params.ext.toLowerCase() : '.' + params.ext.toLowerCase();
    const f = [...db.files.values()].find((x) => x.data && x.hash === params.hash && x.bytes === +params.bytes && x.ext === ext);
    if (!f) NOT_FOUND('片段');
    return JSON.stringify(f.id);
  }],
  ['GET', '/clips/meta', ({ user, q }) => { user(); const f = db.files.get(q.get('id') || ''); if (!f || !f.data) NOT_FOUND('片段'); return { id: f.id, name: f.name, ext: f.ext, hash: f.hash, bytes: f.bytes, createdAt: f.createdAt, updatedAt: f.updatedAt }; }],
  ['GET', '/clips/url', ({ req, res, q }) => { const f = db.files.get(q.get('id') || ''); if (!f || !f.data) NOT_FOUND('文件'); serveBytes(req, res, f.data, MIME[f.ext], f.name); }, { public: true, raw: true }],
);

// ----- 云文稿 -----
const spaceDocs = (u, spaceId) => [...db.docs.values()].filter((d) => !d.deletedAt && d.spaceId === spaceId && canAccess(u, d)).sort(bySortDesc('updatedAt'));
routes.push(
  ['POST', '/spaces/:id/docs', ({ user, params, body }) => {
    const u = user(), doc = createDoc(u, params.id, body.fileId, body.snapImages, body.expectId);
    // 替身即时完成转换：文稿立即是云文稿（super=yes），并推送 docUpgraded
    setTimeout(() => { if (io) io.to(docRoom(doc.id)).to(userRoom(u.id)).emit('docUpgraded', doc.id); }, 200);
    userUpdated(u);
    return docView(doc);
  }],
  ['PUT', '/docs/:id/super', ({ user, params }) => { const doc = findDoc(user(), params.id); doc.super = 'yes'; return docView(doc); }],
  ['GET', '/docs/:id', ({ user, params }) => docView(findDoc(user(), params.id))],
  ['GET', '/users/:id/docs', ({ user, q }) => {
    const u = user(), ext = q.get('doc.ext');
    return list(q, spaceDocs(u, u.id).filter((d) => !ext || d.ext === ext), docView);
  }],
  ['GET', '/spaces/:id/my/docs', ({ user, params, q }) => { const u = user(); return list(q, spaceDocs(u, params.id).filter((d) => d.creatorId === u.id), docView); }],
  // 共享给我的：个人空间时是别人个人空间里我参与的文稿，团队空间时是团队里别人创建的文稿
  ['GET', '/spaces/:id/shared/in/docs', ({ user, params, q }) => {
    const u = user(), docs = params.id === u.id ? [...db.docs.values()].filter((d) => !d.deletedAt && d.spaceType === 'user' && d.creatorId !== u.id && memberOf(d, u.id)) : spaceDocs(u, params.id);
    return list(q, docs.filter((d) => d.creatorId !== u.id).sort(bySortDesc('updatedAt')), docView);
  }],
  // 有未解决讨论的协作文稿（排除当前文稿）
  ['GET', '/spaces/:id/docs', ({ user, params, q }) => {
    const u = user(), gt = parseInt(q.get('unsolvedSlideNum_gt') || '-1', 10), not = q.get('doc.id!');
    return list(q, spaceDocs(u, params.id).filter((d) => unsolvedSlideNum(d) > gt && d.id !== not), (d) => pptFileItemView(d, u));
  }],
  ['GET', '/spaces/:id/search/versions', ({ user, params, q }) => {
    const u = user(), word = (q.get('q') || '').trim().toLowerCase();
    const hits = [...db.versions.values()].filter((v) => { const d = db.docs.get(v.docId); return d.spaceId === params.id && canAccess(u, d) && (q.get('deleted') !== 'no' || !v.deletedAt); })
      .filter((v) => { const d = db.docs.get(v.docId), s = db.slides.get(v.slideId); return !word || [d.name, s.notes, v.text].some((t) => String(t || '').toLowerCase().includes(word)); })
      .sort(bySortDesc('createdAt'));
    return list(q, hits, (v) => ({ ...slideVersionView(v), highlight: word ? [word] : [] }));
  }],
);

// ----- 分支 -----
routes.push(
  ['GET', '/branchs/:id', ({ user, params }) => branchView(docOfBranch(user(), params.id))],
  ['DELETE', '/branchs/:id', ({ user, params }) => {
    const u = user(), doc = docOfBranch(u, params.id); if (doc.creatorId !== u.id) fail(403, 'forbidden', '只有创建者可以删除文稿');
    doc.deletedAt = now(); userUpdated(u); return {};
  }],
  ['PUT', '/branchs/:id/preview', ({ user, params }) => { const doc = docOfBranch(user(), params.id); buildPreview(doc); return branchView(doc); }],
  ['PUT', '/branchs/:id/publish', ({ user, params }) => { const doc = docOfBranch(user(), params.id); canEdit(user(), doc); doc.publishedAt = now(); buildPreview(doc); return docView(doc); }],
  ['GET', '/branchs/:id/slides', ({ user, params, q }) => {
    // ids：幻灯片ID、版本ID或分支幻灯片ID（分支ID + 页号，即列表项的 id）；deletedAt= .null. 只要分支内的页，deletedAt!=.null. 只要已删除的页
    const doc = docOfBranch(user(), params.id), ids = q.get('ids') ? q.get('ids').split(',') : null, vid = q.get('versionId');
    let slides = docSlides(doc).filter((s) => (ids ? [s.id, s.versionId, branchSlideId(s)].some((x) => ids.includes(x)) : true) && (!vid || s.versionId === vid));
    if (isNullParam(q.get('deletedAt'))) slides = slides.filter((s) => s.inBranch);
    if (isNullParam(q.get('deletedAt!'))) slides = slides.filter((s) => !s.inBranch);
    return list(q, slides, (s) => ({ ...slideItemView(s), id: branchSlideId(s) }));
  }],
  // 新增一页：fileId 为该页的 pptx，snapImage 为缩略图，positionIndex 从 1 开始
  ['POST', '/branchs/:id/slides', ({ user, params, body }) => {
    const u = user(), doc = docOfBranch(u, params.id); canEdit(u, doc);
    const slide = newSlide(doc, u, needFile(body.fileId, '幻灯片').id, needFile(body.snapImage, '缩略图').id, parseInt(body.positionIndex, 10) || 0);
    touch(doc); docEvent(doc, u, 'branch.includeSlide', slide.versionId, { slideId: slide.id, versionId: slide.versionId });
    return slideItemView(slide);
  }],
  ['DELETE', '/branchs/:id/slides/:slide', ({ user, params }) => {
    const u = user(), doc = docOfBranch(u, params.id), s = findSlide(u, params.slide); canEdit(u, doc);
    s.inBranch = false; s.deletedAt = now(); touch(doc);
    docEvent(doc, u, 'branch.excludeSlide', s.id, { slideId: s.id, versionId: s.versionId, deletedAt: s.deletedAt });
    return {};
  }],
  // 把某个版本（所在的页）放回分支，并以它为当前版本
  ['POST', '/branchs/:id/versions/:version', ({ user, params }) => {
    const u = user(), doc = docOfBranch(u, params.id), v = findVersion(u, params.version), s = db.slides.get(v.slideId); canEdit(u, doc);
    if (v.docId !== doc.id) fail(400, 'invalidParam', '版本不属于该文稿');
    s.inBranch = true; s.deletedAt = null; s.versionId = v.id; s.updatedAt = now(); touch(doc);
    docEvent(doc, u, 'branch.includeSlide', v.id, { slideId: s.id, versionId: v.id });
    return slideVersionView(v);
  }],
  // 原子地切换某页的当前版本
  ['PUT', '/branchs/:id/versions/:version', ({ user, params }) => {
    const u = user(), doc = docOfBranch(u, params.id), v = findVersion(u, params.version), s = db.slides.get(v.slideId); canEdit(u, doc);
    if (v.docId !== doc.id) fail(400, 'invalidParam', '版本不属于该文稿');
    const prev = s.versionId; s.versionId = v.id; s.inBranch = true; s.deletedAt = null; s.updatedAt = now(); touch(doc);
    docEvent(doc, u, 'branch.atomUpdateVersion', v.id, { value: v.id, slideId: s.id }, { value: prev, slideId: s.id });
    return { code: 'Ok', message: '成功', data: [] };
  }],
  ['PUT', '/branchs/:id/orders/slides', ({ user, params, body }) => {
    const u = user(), doc = docOfBranch(u, params.id); canEdit(u, doc);
    const ids = (body.slideIds || []).map((id) => findSlide(u, id).id).filter((id, i, a) => a.indexOf(id) === i && db.slides.get(id).docId === doc.id);
    doc.order = [...ids, ...doc.order.filter((id) => !ids.includes(id))]; touch(doc);
    return docView(doc);
  }],
  ['PUT', '/branchs/:id/slides/:slide/status/:status', ({ user, params }) => {
    const u = user(), doc = docOfBranch(u, params.id), s = findSlide(u, params.slide);
    if (!['none', 'todo', 'doing', 'done'].includes(params.status)) fail(400, 'invalidParam', '状态不正确');
    s.status = params.status; s.updatedAt = now();
    docEvent(doc, u, 'slide.changeStatus', s.id, { value: s.status, slideId: s.id });
    notify(s.userId, u, doc, 'slide.changeStatus', `${u.name} 把文稿「${doc.name}」的幻灯片状态改为 ${s.status}`);
    return {};
  }],
  ['DELETE', '/branchs/:id/slides/:slide/users', ({ user, params }) => {
    const u = user(), doc = docOfBranch(u, params.id), s = findSlide(u, params.slide); canEdit(u, doc);
    const old = s.userId; s.userId = null;
    docEvent(doc, u, 'slide.removeAssignUser', s.id, { value: old, slideId: s.id });
    notify(old, u, doc, 'slide.removeAssignUser', `${u.name} 取消了你在文稿「${doc.name}」中的幻灯片指派`);
    return {};
  }],
);

// ----- 幻灯片、版本、讨论、表态 -----
const chatOf = (u, id) => { const c = db.chats.get(id); if (!c) NOT_FOUND('讨论'); findDoc(u, c.docId); return c; };
function addChat(u, slide, body, repliedId) {
  const doc = db.docs.get(slide.docId), mentions = [].concat(body.mentionUserIds || []).join(',').split(',').filter((id) => db.users.has(id));
  const c = { id: slide.id + (repliedId ? 'R' : 'C') + rand(5), docId: doc.id, slideId: slide.id, versionId: slide.versionId, repliedId: repliedId || null, status: 'opened',
    content: String(body.content || ''), voice: body.voice || null, duration: parseInt(body.duration, 10) || 0, area: body.area || null, mentionUserIds: mentions,
    creatorId: u.id, createdAt: now(), updatedAt: now() };
  db.chats.set(c.id, c);
  return c;
}
routes.push(
  ['GET', '/slides/:id', ({ user, params }) => slideItemView(findSlide(user(), params.id))],
  ['PUT', '/slides/:id/notes', ({ user, params, body }) => { const u = user(), s = findSlide(u, params.id); canEdit(u, db.docs.get(s.docId)); s.notes = String(body.notes || ''); return slideItemView(s); }],
  ['GET', '/slides/:id/versions', ({ user, params, q }) => {
    const s = findSlide(user(), params.id), id = q.get('id');
    return list(q, slideVersions(s).filter((v) => !id || v.id === id), slideVersionView);
  }],
  // 上传新版本：成为该页在分支中的当前版本；replaces 为 [媒体路径, 片段ID] 对
  ['POST', '/slides/:id/versions', ({ user, params, body }) => {
    const u = user(), s = findSlide(u, params.id), doc = db.docs.get(s.docId); canEdit(u, doc);
    const v = newVersion(s, u, needFile(body.fileId, '幻灯片').id, needFile(body.snapImage, '缩略图').id);
    v.replaces = body.replaces || []; s.inBranch = true; s.deletedAt = null; touch(doc);
    docEvent(doc, u, 'slide.addVersion', s.id, { versionId: v.id, slideId: s.id });
    for (const id of new Set([doc.creatorId, s.userId])) notify(id, u, doc, 'slide.addVersion', `${u.name} 上传了文稿「${doc.name}」第 ${doc.order.indexOf(s.id) + 1} 页的新版本`);
    return slideVersionView(v);
  }],
  ['GET', '/versions/:id', ({ user, params }) => versionItemView(findVersion(user(), params.id))],
  ['PUT', '/versions/:id/recover', ({ user, params }) => {
    const u = user(), v = findVersion(u, params.id), doc = db.docs.get(v.docId); canEdit(u, doc);
    v.deletedAt = null; v.updatedAt = now();
    docEvent(doc, u, 'version.recover', v.id, { value: v.id, slideId: v.slideId });
    return slideVersionView(v);
  }],
  ['PUT', '/slides/:id/users/:user', ({ user, params }) => {
    const u = user(), s = findSlide(u, params.id), doc = db.docs.get(s.docId); canEdit(u, doc);
    const target = db.users.get(params.user); if (!target || !canAccess(target, doc)) fail(400, 'invalidParam', '该用户不是文稿成员');
    s.userId = target.id; s.updatedAt = now();
    docEvent(doc, u, 'slide.assignUser', s.id, { value: target.id, slideId: s.id });
    notify(target.id, u, doc, 'slide.assignUser', `${u.name} 把文稿「${doc.name}」第 ${doc.order.indexOf(s.id) + 1} 页指派给你`);
    return {};
  }],
  ['GET', '/slides/:id/users/likes', ({ user, params, q }) => {
    const s = findSlide(user(), params.id), who = q.get('creatorId');
    return list(q, db.likes.filter((l) => l.slideId === s.id && (!who || l.creatorId === who)), likeView);
  }],
  ['POST', '/slides/:id/users/likes/:like', ({ user, params }) => {
    const u = user(), s = findSlide(u, params.id); if (!LIKES.includes(params.like)) fail(400, 'invalidParam', '表态不正确');
    let l = db.likes.find((x) => x.slideId === s.id && x.creatorId === u.id && x.like === params.like);
    if (!l) { l = { slideId: s.id, like: params.like, creatorId: u.id, createdAt: now() }; db.likes.push(l); docEvent(db.docs.get(s.docId), u, 'slide.addLike', s.id, { value: l.like, slideId: s.id }); }
    return likeView(l);
  }],
  ['DELETE', '/slides/:id/users/likes/:like', ({ user, params }) => {
    const u = user(), s = findSlide(u, params.id), i = db.likes.findIndex((x) => x.slideId === s.id && x.creatorId === u.id && x.like === params.like);
    if (i < 0) NOT_FOUND('表态');
    db.likes.splice(i, 1); return {};
  }],
  ['GET', '/slides/:id/chats', ({ user, params, q }) => {
    const s = findSlide(user(), params.id), st = q.get('status');
    const cs = [...db.chats.values()].filter((c) => c.slideId === s.id && !c.repliedId && (!st || c.status === st)).sort(bySortDesc('createdAt'));
    return list(q, cs, chatView);
  }],
  ['POST', '/slides/:id/chats', ({ user, params, body }) => {
    const u = user(), s = findSlide(u, params.id), doc = db.docs.get(s.docId);
    if (body.repliedId) chatOf(u, body.repliedId);
    const c = addChat(u, s, body, body.repliedId);
    docEvent(doc, u, 'slide.addChat', s.id, { value: c.id, slideId: s.id });
    for (const id of new Set([...docPeople(doc), ...c.mentionUserIds])) notify(id, u, doc, 'slide.addChat', `${u.name} 在文稿「${doc.name}」第 ${doc.order.indexOf(s.id) + 1} 页发表了讨论：${c.content}`);
    return chatView(c);
  }],
  ['DELETE', '/chats/:id', ({ user, params }) => {
    const u = user(), c = chatOf(u, params.id), doc = db.docs.get(c.docId);
    if (c.creatorId !== u.id && doc.creatorId !== u.id) fail(403, 'forbidden', '只能删除自己的讨论');
    for (const [k, r] of db.chats) if (r.repliedId === c.id || k === c.id) db.chats.delete(k);
    docEvent(doc, u, 'ChatRemoved', c.id, c.id);
    return {};
  }],
  ['DELETE', '/replies/:id', ({ user, params }) => {
    const u = user(), c = chatOf(u, params.id); if (!c.repliedId) NOT_FOUND('回复');
    if (c.creatorId !== u.id) fail(403, 'forbidden', '只能删除自己的回复');
    db.chats.delete(c.id); return {};
  }],
  ['PUT', '/chats/:id/status/:status', ({ user, params }) => {
    const u = user(), c = chatOf(u, params.id), doc = db.docs.get(c.docId);
    if (!['opened', 'closed'].includes(params.status)) fail(400, 'invalidParam', '状态不正确');
    c.status = params.status; c.updatedAt = now();
    docEvent(doc, u, 'chat.changeStatus', c.id, { value: c.status, slideId: c.slideId });
    return {};
  }],
  ['GET', '/chats/:id/replies', ({ user, params, q }) => { const c = chatOf(user(), params.id); return list(q, [...db.chats.values()].filter((r) => r.repliedId === c.id).sort((a, b) => (a.createdAt < b.createdAt ? -1 : 1)), chatView); }],
  ['POST', '/chats/:id/replies', ({ user, params, body }) => {
    const u = user(), c = chatOf(u, params.id), doc = db.docs.get(c.docId), r = addChat(u, db.slides.get(c.slideId), body, c.id);
    notify(c.creatorId, u, doc, 'chat.reply', `${u.name} 回复了你在文稿「${doc.name}」中的讨论：${r.content}`);
    return chatView(r);
  }],
);

// ----- 成员、邀请链接、审阅人、分享 -----
const memberRec = (u, id) => { const m = db.members.get(id); if (!m) NOT_FOUND('成员'); return { m, doc: findDoc(u, m.docId) }; };
const canManage = (u, doc) => { const m = memberOf(doc, u.id); if (doc.creatorId !== u.id && !(m && ['owner', 'admin'].includes(m.role))) fail(403, 'forbidden', '只有拥有者或管理员可以管理成员'); };
function addMember(u, doc, body) {
  canManage(u, doc);
  const target = body.userId ? db.users.get(String(body.userId)) : db.mobiles.get(String(body.mobile || ''));
  if (!target) NOT_FOUND('用户');
  const role = String(body.role || 'member'); if (!ROLES.includes(role) || role === 'owner') fail(400, 'invalidParam', '角色不正确');
  let m = memberOf(doc, target.id);
  if (!m) {
    if ([...db.members.values()].filter((x) => x.docId === doc.id).length >= FREE.maxDocUserNum) fail(403, 'exceedLimit', `文稿成员已达上限（${FREE.maxDocUserNum}人）`);
    m = { id: doc.id + 'M' + rand(7), docId: doc.id, userId: target.id, role, name: body.name || target.name, isReviewMode: !!body.isReviewMode, createdAt: now() };
    db.members.set(m.id, m);
    docEvent(doc, u, 'doc.addUser', m.id, { ...personView(target), id: m.id, role });
    notify(target.id, u, doc, 'doc.addUser', `${u.name} 邀请你协作文稿「${doc.name}」`, { role });
  }
  return memberView(m);
}
function removeMember(u, id) {
  const { m, doc } = memberRec(u, id);
  if (m.userId !== u.id) canManage(u, doc);
  if (m.role === 'owner') fail(400, 'invalidParam', '不能移除拥有者');
  db.members.delete(m.id); db.invites.delete(m.id);
  for (const s of docSlides(doc)) if (s.userId === m.userId) s.userId = null;
  docEvent(doc, u, 'doc.removeUser', m.id, { userId: m.userId });
  notify(m.userId, u, doc, 'doc.removeUser', `${u.name} 将你移出了文稿「${doc.name}」`);
  return memberView(m);
}
function changeRole(u, id, role) {
  const { m, doc } = memberRec(u, id); canManage(u, doc);
  if (!ROLES.includes(role) || role === 'owner' || m.role === 'owner') fail(400, 'invalidParam', '角色不正确');
  m.role = role;
  notify(m.userId, u, doc, 'doc.changeRole', `${u.name} 把你在文稿「${doc.name}」中的角色改为 ${role}`, { role });
  return memberView(m);
}
const DURATION = { hour: 3600e3, hours: 3600e3, day: 86400e3, days: 86400e3 };
routes.push(
  ['GET', '/docs/:id/users', ({ user, params, q }) => { const doc = findDoc(user(), params.id); return list(q, [...db.members.values()].filter((m) => m.docId === doc.id), memberView); }],
  ['POST', '/docs/:id/users', ({ user, params, body }) => { const u = user(); return addMember(u, findDoc(u, params.id), body); }],
  ['DELETE', '/docs/users/:id', ({ user, params }) => removeMember(user(), params.id)],
  ['PUT', '/docs/users/:id/role/:role', ({ user, params }) => changeRole(user(), params.id, params.role)],
  // 邀请链接挂在邀请人的成员记录上
  ['GET', '/docs/users/:id/invite', ({ user, params }) => { memberRec(user(), params.id); return inviteView(db.invites.get(params.id) || { id: params.id, code: null, role: 'editor', duration: '7 days', status: 'disabled', expiredAt: null }); }],
  ['PUT', '/docs/users/:id/invite', ({ user, params, body }) => {
    const u = user(), { m, doc } = memberRec(u, params.id); if (m.userId !== u.id) fail(403, 'forbidden', '只能设置自己的邀请链接'); canManage(u, doc);
    const role = String(body.role || 'editor'), d = String(body.duration || '7 days').match(/^(\d+)\s*(hours?|days?)$/);
    if (!ROLES.includes(role) || role === 'owner') fail(400, 'invalidParam', '角色不正确');
    const old = db.invites.get(m.id), inv = { id: m.id, code: old && old.status === 'enabled' ? old.code : rand(8), role, duration: String(body.duration || '7 days'), status: 'enabled',
      expiredAt: d ? new Date(Date.now() + +d[1] * DURATION[d[2]]).toISOString() : null };
    db.invites.set(m.id, inv); return inviteView(inv);
  }],
  ['DELETE', '/docs/users/:id/invite', ({ user, params }) => {
    const u = user(), { m } = memberRec(u, params.id); if (m.userId !== u.id) fail(403, 'forbidden', '只能关闭自己的邀请链接');
    const inv = db.invites.get(m.id) || { id: m.id, code: null, role: 'editor', duration: '7 days', expiredAt: null };
    inv.status = 'disabled'; db.invites.set(m.id, inv); return inviteView(inv);
  }],
  ['GET', '/docs/:id/reviewers', ({ user, params, q }) => { const doc = findDoc(user(), params.id); return list(q, [...db.reviewers.values()].filter((r) => r.docId === doc.id).sort(bySortDesc('createdAt')), reviewerView); }],
  ['POST', '/docs/:id/reviewers', ({ user, params, body }) => {
    const u = user(), doc = findDoc(u, params.id); canEdit(u, doc);
    const name = String(body.name || '').trim(); if (!name) fail(400, 'invalidParam', '缺少审阅人名称');
    const r = { id: 'r' + rand(15), docId: doc.id, name, token: rand(32), expiredAt: new Date(Date.now() + 7 * 86400e3).toISOString(), createdAt: now() };
    db.reviewers.set(r.id, r); return reviewerView(r);
  }],
  ['PUT', '/reviewers/:id/token', ({ user, params }) => {
    const u = user(), r = db.reviewers.get(params.id); if (!r) NOT_FOUND('审阅人'); canEdit(u, findDoc(u, r.docId));
    r.token = rand(32); r.expiredAt = new Date(Date.now() + 7 * 86400e3).toISOString(); return reviewerView(r);
  }],
  ['POST', '/docs/:id/shares', ({ user, params }) => {
    const u = user(), doc = findDoc(u, params.id); canEdit(u, doc);
    let sh = doc.shareId && db.shares.get(doc.shareId);
    if (!sh) { sh = { id: 's' + rand(15), docId: doc.id, createdAt: now(), updatedAt: now() }; db.shares.set(sh.id, sh); doc.shareId = sh.id; }
    if (!doc.releaseUpdatedAt) { doc.releaseUpdatedAt = doc.branchUpdatedAt; buildPreview(doc); }
    return shareView(sh);
  }],
  ['PUT', '/docs/:id/shared/:status', ({ user, params }) => {
    const u = user(), doc = findDoc(u, params.id); canEdit(u, doc);
    if (!['yes', 'no'].includes(params.status)) fail(400, 'invalidParam', '状态不正确');
    if (params.status === 'yes' && !doc.shareId) fail(400, 'invalidParam', '尚未开启分享');
    doc.shared = params.status; if (params.status === 'no') doc.shareId = null; // 关闭分享：默认分享随之取消
    return docView(doc);
  }],
  // 发布分享的最新内容；expectedReleaseUpdatedAt 是调用方看到的分支更新时间
  ['PUT', '/shares/:id/release', ({ user, params, body }) => {
    const u = user(), sh = db.shares.get(params.id); if (!sh) NOT_FOUND('分享'); const doc = findDoc(u, sh.docId); canEdit(u, doc);
    doc.releaseUpdatedAt = body.expectedReleaseUpdatedAt || doc.branchUpdatedAt; sh.updatedAt = now(); buildPreview(doc);
    return docView(doc);
  }],
);

// ----- 通知 -----
// /users/{空间ID}/notices：当前用户在该空间的通知（个人空间的 ID 即用户 ID）；未读在前，新的在前
function myNotices(u, q, spaceId) {
  const ids = q.get('ids') ? q.get('ids').split(',') : null, st = q.get('status'), doc = q.get('docId'), gt = q.get('createdAt_gt'), lt = q.get('createdAt_lt');
  return [...db.notices.values()].filter((n) => n.userId === u.id && (!spaceId || n.spaceId === spaceId) && (!ids || ids.includes(n.id)) && (!st || n.status === st)
    && (!doc || n.docId === doc) && (!toIso(gt) || n.createdAt > toIso(gt)) && (!toIso(lt) || n.createdAt < toIso(lt)))
    .sort((a, b) => (a.status !== b.status ? (a.status === 'unread' ? -1 : 1) : a.createdAt < b.createdAt ? 1 : -1));
}
const noticeOf = (u, id) => { const n = db.notices.get(id); if (!n || n.userId !== u.id) NOT_FOUND('通知'); return n; };
routes.push(
  ['GET', '/users/:space/notices', ({ user, params, q }) => list(q, myNotices(user(), q, params.space), noticeView)],
  ['GET', '/notices', ({ user, q }) => list(q, myNotices(user(), q, null), noticeView)],
  ['PUT', '/users/:space/notices/status/read', ({ user, params }) => {
    const u = user(); for (const n of myNotices(u, new URLSearchParams(), params.space)) { n.status = 'read'; n.updatedAt = now(); } return {};
  }],
  ['PUT', '/notices/:id/status/:status', ({ user, params }) => {
    const n = noticeOf(user(), params.id); if (!['read', 'unread'].includes(params.status)) fail(400, 'invalidParam', '状态不正确');
    n.status = params.status; n.updatedAt = now(); return noticeView(n);
  }],
  ['DELETE', '/notices/:id', ({ user, params }) => { const n = noticeOf(user(), params.id); db.notices.delete(n.id); return noticeView(n); }],
);

// ----- 旧的 ppts 接口：同一份存储的另一种视图 -----
routes.push(
  ['GET', '/users/:id/ppts', ({ user, q }) => { const u = user(); return list(q, [...db.docs.values()].filter((d) => !d.deletedAt && canAccess(u, d)).sort(bySortDesc('createdAt')), (d) => pptFileItemView(d, u)); }],
  ['POST', '/users/:id/ppts', ({ user, body }) => { const u = user(); return pptDetailView(createDoc(u, u.selectedSpaceId, body.fileId, body.snapImages)); }],
  // 任务：替身即时完成，status 直接为 done
  ['POST', '/tasks/ppts', ({ user, body }) => {
    const u = user(), doc = createDoc(u, u.selectedSpaceId, body.fileId, body.snapImages, body.expectPptId);
    const t = { id: 't' + rand(15), type: 'ppt', status: 'done', targetId: doc.id, creatorId: u.id, createdAt: now(), updatedAt: now() };
    db.tasks.set(t.id, t); return t;
  }],
  ['GET', '/tasks/:id', ({ user, params }) => { const u = user(), t = db.tasks.get(params.id); if (!t || t.creatorId !== u.id) NOT_FOUND('任务'); return t; }],
  ['GET', '/ppts/:id', ({ user, params }) => pptDetailView(findDoc(user(), params.id))],
  ['GET', '/ppts/:id/id/maps', ({ user, params }) => {
    const doc = findDoc(user(), params.id);
    return { newId: doc.id, branchs: { [branchId(doc)]: branchId(doc) }, versions: Object.fromEntries(docSlides(doc).map((s) => [s.id, s.versionId])) };
  }],
  ['GET', '/ppts/:id/slides', ({ user, params, q }) => {
    const doc = findDoc(user(), params.id), who = q.get('userId'), not = q.get('status!');
    if (q.get('branchId') && q.get('branchId') !== branchId(doc)) NOT_FOUND('分支');
    return list(q, docSlides(doc).filter((s) => s.inBranch && (!who || s.userId === who) && (!not || s.status !== not)), slideItemView);
  }],
);

// ----- 资料：空间资料即空间内文稿的原文件 -----
const resourceView = (r) => ({ id: r.id, name: r.name, ext: r.ext, path: fileUrl(r.fileId), bytes: (db.files.get(r.fileId) || {}).bytes || 0, spaceId: r.spaceId, creatorId: r.creatorId,
  creator: creatorView(db.users.get(r.creatorId)), snapImage: r.snapId ? fileUrl(r.snapId) : null, createdAt: r.createdAt, updatedAt: r.createdAt });
const spaceResources = (u, spaceId) => spaceDocs(u, spaceId).map((d) => ({ id: 'R' + d.id, name: d.name + d.ext, ext: d.ext, fileId: d.fileId, spaceId, creatorId: d.creatorId, snapId: (db.versions.get(db.slides.get(d.order[0]) ? db.slides.get(d.order[0]).versionId : '') || {}).snapId, createdAt: d.createdAt }));
routes.push(
  ['GET', '/spaces/:id/resources', ({ user, params, q }) => { const u = user(); if (!spaceOf(params.id) || !inSpace(u, params.id)) fail(403, 'forbidden', '不是该空间的成员'); return list(q, spaceResources(u, params.id).sort(bySortDesc('createdAt')), resourceView); }],
  ['GET', '/resources/:id', ({ user, params }) => {
    const u = user(), d = db.docs.get(params.id.slice(1)); if (!params.id.startsWith('R') || !d || !canAccess(u, d)) NOT_FOUND('资料');
    return resourceView(spaceResources(u, d.spaceId).find((r) => r.id === params.id));
  }],
);

// ----- AI（格者）：回答由请求内容算出；每个空间有免费次数，用完即拒绝 -----
const phrases = (text) => String(text).split(/[\s,，。.;；:：!！?？、\n\r]+|的|与|和|及|在|中/).map((s) => s.trim()).filter((s) => s.length > 1);
function aiText(type, prompt) {
  const ps = phrases(prompt), key = ps[0] || String(prompt).trim();
  switch (type) {
    case 'summary': return '要点：\n' + (ps.length ? ps.slice(0, 3) : [key]).map((p, i) => `${i + 1}. ${p}`).join('\n');
    case 'streamline': return [...new Set(ps)].join('，') + '。';
    default: return `${String(prompt).trim()}\n围绕“${key}”，可以从三个方面展开：首先，说明${key}的背景与意义；其次，分析${ps[1] || key}的现状与问题；最后，提出${ps[2] || key}的做法与展望。`;
  }
}
function useAI(u, spaceId) {
  if (!spaceOf(spaceId) || !inSpace(u, spaceId)) fail(403, 'forbidden', '不是该空间的成员');
  const left = aiTimes(spaceId); if (left <= 0) fail(403, 'exceedLimit', '格者AI可用次数已用完，请升级套餐');
  spaceAI.set(spaceId, left - 1);
}
function outlineTitles(type, value) {
  if (type === 'outline') return String(value).split(/\r?\n/).map((l) => l.replace(/^\s*(#+|[-*•]|\d+[.、)]|[一二三四五六七八九十]+、)\s*/, '').trim()).filter(Boolean);
  const topic = String(value).trim();
  return [topic, ...phrases(topic).filter((p) => p !== topic).map((p) => `关于${p}`), '总结与展望'];
}
routes.push(
  ['POST', '/spaces/:id/gezhe/contents', ({ user, params, body, req, res }) => {
    const u = user(), type = String(body.type || 'expansion'), prompt = String(body.prompt || '');
    if (!prompt.trim()) fail(400, 'invalidParam', '缺少 prompt');
    useAI(u, params.id);
    if (type === 'image_generation' || type === 'image_searching') {
      const n = Math.min(Math.max(parseInt(body.count, 10) || 4, 1), 8);
      const images = Array.from({ length: n }, (_, i) => fileUrl(addFile(`ai-${i + 1}.png`, makePng(256, 256, prompt + '#' + i + '#' + type), params.id, u.id).id));
      return { format: 'image', type, prompt, title: body.title || null, images, rawText: '' };
    }
    const text = aiText(type, prompt);
    if (String(body.stream) === 'true' || /yes/i.test(req.headers['response-event-stream'] || '')) {
      res.writeHead(200, { 'Content-Type': 'text/event-stream; charset=utf-8', 'Cache-Control': 'no-cache' });
      for (const piece of text.match(/[\s\S]{1,8}/g)) res.write(`data:${JSON.stringify({ id: rand(8), delta: { content: piece } })}\n\n`);
      return res.end();
    }
    return { format: 'txt', type, prompt, rawText: text, images: [] };
  }, { raw: true }],
  ['POST', '/spaces/:id/gezhe/docs/outline', ({ user, params, body }) => {
    const u = user(); if (!String(body.value || '').trim()) fail(400, 'invalidParam', '缺少主题');
    useAI(u, params.id);
    const titles = outlineTitles(body.type, body.value);
    return { id: 'g' + rand(15), title: titles[0], outline: [`# ${titles[0]}`, ...titles.slice(1).map((t, i) => `${i + 1}. ${t}`)].join('\n'), style: body.style, theme: body.theme };
  }],
  ['POST', '/spaces/:id/gezhe/docs/slides', ({ user, params, body }) => {
    const u = user(); if (!String(body.value || '').trim()) fail(400, 'invalidParam', '缺少主题或大纲');
    useAI(u, params.id);
    const titles = outlineTitles(body.type, body.value);
    const slides = titles.map((t, i) => textSlide(i, t, i === 0 ? 'AI 生成' : `• ${t}\n• ${titles[0]}：${t}的要点`));
    const f = addFile(titles[0] + '.pptx', buildDeck(960, 540, slides), params.id, u.id);
    return { id: f.id, name: f.name, path: fileUrl(f.id), slideNum: slides.length, titles };
  }],
);

// ---------- 对象存储（上传令牌指向这里）、版本更新、网页 ----------
function oss(req, res, url, raw) {
  const m = url.pathname.match(/^\/oss\/[^/]+\/(f[0-9a-z]{19})[^/]*$/), f = m && db.files.get(m[1]);
  const xmlErr = (status, code) => { res.writeHead(status, { 'Content-Type': 'application/xml' }); res.end(`<?xml version="1.0" encoding="UTF-8"?><Error><Code>${code}</Code></Error>`); };
  if (!f) return xmlErr(404, 'NoSuchKey');
  if (req.headers.authorization !== 'OSS stand-in:' + f.sign) return xmlErr(403, 'SignatureDoesNotMatch');
  const uploadId = url.searchParams.get('uploadId'), up = uploadId && db.multiparts.get(uploadId);
  if (uploadId && (!up || up.fileId !== f.id)) return xmlErr(404, 'NoSuchUpload');
  const done = (data) => { f.data = data; f.bytes = data.length; f.hash = md5(data); f.updatedAt = now(); res.writeHead(200, { ETag: `"${md5(data).toUpperCase()}"` }); res.end(); };
  // WebClient.UploadFile 在 .NET Framework 下即使用 PUT 也包成 multipart/form-data
  if (req.method === 'PUT' && !uploadId) return done(/^multipart\/form-data/i.test(req.headers['content-type'] || '') ? Buffer.from(multipartFile(req, raw).data) : raw);
  // 分片：各片都 PUT 到同一个 partNumber 地址，按 ETag 保存；完成时按 <Part> 中的 ETag 顺序拼接
  if (req.method === 'PUT' && url.searchParams.get('partNumber')) { const etag = `"${md5(raw).toUpperCase()}"`; up.parts.set(etag, raw); res.writeHead(200, { ETag: etag }); return res.end(); }
  if (req.method === 'POST') {
    const tags = [...raw.toString('utf8').matchAll(/<Part>\s*<PartNumber>(\d+)<\/PartNumber>\s*<ETag>([^<]+)<\/ETag>\s*<\/Part>/g)].sort((a, b) => a[1] - b[1]);
    if (!tags.length || tags.some((t) => !up.parts.has(xmlUnesc(t[2])))) return xmlErr(400, 'InvalidPart');
    db.multiparts.delete(uploadId);
    return done(Buffer.concat(tags.map((t) => up.parts.get(xmlUnesc(t[2])))));
  }
  return xmlErr(405, 'MethodNotAllowed');
}
const UPDATE_DIR = __dirname;
const versionXml = fs.readFileSync(path.join(UPDATE_DIR, 'version.xml'), 'utf8');
const updateName = versionXml.match(/<latestVersionFile>([^<]+)</)[1], updateVersion = versionXml.match(/<latestVersion>([^<]+)</)[1];
const updateZip = writeZip([['readme.txt', Buffer.from(`CaldaVel ${updateVersion} update package built by the CaldaVel server stand-in.\r\n`, 'utf8')]], true);
if (+versionXml.match(/<latestVersionFileSize>(\d+)</)[1] !== updateZip.length) throw new Error(`version.xml: latestVersionFileSize should be ${updateZip.length}`);
function update(req, res, p) {
  const name = decodeURIComponent(p.slice('/update/'.length));
  if (name === 'version.xml') return serveBytes(req, res, Buffer.from(versionXml, 'utf8'), 'application/xml');
  if (name === updateName) return serveBytes(req, res, updateZip, 'application/zip', updateName);
  send(res, 404, { code: 'notFound', message: '文件不存在', data: [] });
}

// ---------- 分发 ----------
const compiled = routes.map(([method, pattern, fn, opts]) => ({ method, fn, opts: opts || {}, keys: (pattern.match(/:\w+/g) || []).map((k) => k.slice(1)),
  re: new RegExp('^' + pattern.replace(/[.]/g, '\\.').replace(/:\w+/g, '([^/]+)') + '$') }));
async function handle(req, res) {
  const chunks = []; for await (const c of req) chunks.push(c);
  const raw = Buffer.concat(chunks), url = new URL(req.url, BASE), p = url.pathname;
  try {
    if (p.startsWith('/oss/')) return oss(req, res, url, raw);
    if (p.startsWith('/update/')) return update(req, res, p);
    if (!p.startsWith('/api/')) {
      const html = `<!DOCTYPE html><html><head><meta charset="utf-8"><title>CaldaVel</title></head><body><p>CaldaVel 替身服务器：网页端（${xmlEsc(p)}）不在替身范围内。</p></body></html>`;
      return send(res, 200, html, { 'Content-Type': 'text/html; charset=utf-8' });
    }
    const sub = p.slice(4), method = req.method === 'HEAD' ? 'GET' : req.method;
    let params = null, r = null;
    for (const c of compiled) { const m = c.method === method && sub.match(c.re); if (m) { r = c; params = Object.fromEntries(c.keys.map((k, i) => [k, decodeURIComponent(m[i + 1])])); break; } }
    if (!r) fail(404, 'notFound', '接口不存在');
    if (!r.opts.public) authUser(req);
    let body = {};
    try { body = parseBody(req, raw); } catch (e) { fail(400, 'invalidParam', '请求体不是合法的 JSON'); }
    const ctx = { req, res, params, q: url.searchParams, body, raw, token: req.headers['x-auth-token'], user: () => authUser(req) };
    const out = r.fn(ctx);
    if (r.opts.raw && res.headersSent) return;
    if (out === undefined) return res.writableEnded || send(res, 200, {});
    if (out && out.body !== undefined && out.headers) return send(res, 200, out.body, out.headers);
    return send(res, 200, out);
  } catch (e) {
    if (e instanceof HttpError) return send(res, e.status, { code: e.code, message: e.message, data: [] });
    console.error(e);
    return send(res, 500, { code: 'ServerError', message: '服务器内部错误', data: [] });
  }
}

// ---------- socket.io ----------
function startSockets(server) {
  io = new Server(server, { path: '/api/socket.io', serveClient: false });
  io.on('connection', (socket) => {
    const identify = (token) => { const id = db.tokens.get(String(token || '')); if (!id) return null; socket.data.userId = id; socket.join(userRoom(id)); return db.users.get(id); };
    const enter = (u, docId) => { const d = db.docs.get(String(docId || '')); if (!canAccess(u, d)) return socket.emit('internalError', '无权进入该文稿'); socket.join(docRoom(d.id)); socket.emit('entranced', d.id); };
    // init(类型, token)
    socket.on('init', (type, token) => { const u = identify(token === undefined ? type : token); if (u) socket.emit('inited', u.id); else socket.emit('initError', '登录已过期'); });
    socket.on('entrance', (docId) => { const u = db.users.get(socket.data.userId); if (!u) return socket.emit('initError', '未登录'); enter(u, docId); });
    // 重连后的自我介绍：{ CurrentDocCode: token, docId }
    socket.on('iam', (info) => {
      const u = identify(info && info.CurrentDocCode); if (!u) return socket.emit('initError', '登录已过期');
      socket.emit('inited', u.id); if (info.docId) enter(u, info.docId);
    });
  });
}

// ---------- 启动 ----------
const demoTeam = { id: 't' + rand(15), name: '演示团队', createdAt: now() };
db.teams.set(demoTeam.id, demoTeam);
const server = http.createServer((req, res) => { handle(req, res); });
startSockets(server);
server.listen(PORT, HOST, () => console.log(`CaldaVel 替身服务器：${BASE}（REST ${API}，socket.io 路径 /api/socket.io）`));
